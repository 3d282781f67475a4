/*
 * Maps the mesh components gathered by each GenericBatchingCollector into fixed-size blocks inside
 * shared batch meshes, and writes their transformed vertex and index data into those blocks.
 * Register adds a collector to GBCDM, acquires a batch address for every non-null partition block
 * of every mesh part, then uploads valid data; Unregister does the reverse in the opposite order.
 * For each mesh component, SourceData registers a MeshDescriptor in MDM and a ReferenceDescriptor
 * in RDM. TargetData wraps each ReferenceDescriptor in a BatchingDescriptor_cl that registers one
 * BatchData per part in BatchDataMap, plus a TransferDescriptor_cl that holds the part's batch
 * addresses. Every nested type reaches these shared maps through GetInstance, so they only work
 * while this component is the world's global instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Utils;

namespace Game.Components.Graphics._3D;

/// <summary>
/// A global component that owns every shared registry used by batching. It implements the register
/// interfaces of each mapping, so nested types can register keys through casts of GetInstance().
/// </summary>
[ComponentAttribute("Graphics/Generic Batching Manager", false), KeepInHeadlessMode(false)]
public class GenericBatchingManager : Ixtarex.Engine.Component, SafeAccessMapping<GenericBatchingCollector, GenericBatchingManager.GenericBatchingCollectorData>.IRegisterFunc, IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc, DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc, DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc, IFastAccess
{
	#region Accessors
	/// <summary>
	/// Looks the component up on the current world each time. A null result makes the BatchDataMap
	/// callbacks do nothing, because they use the null-conditional call.
	/// </summary>
	public static GenericBatchingManager GetInstance() => GameApplication.Instance.World.GetGlobalComponent<GenericBatchingManager>();
	#endregion
	#region Component's life cycle
	/// <summary>
	/// The parent of the per-block-size child objects. It is created in OnCreate and destroyed in
	/// OnDestroy.
	/// </summary>
	private GameObject GenericBatchingGameObject = null;
	private SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData> GBCDM = new(true, true);
	/// <summary>
	/// The key is the mesh component's DataID, or null once the component is destroyed. A new
	/// MeshDescriptor is built from the component with an empty string, and ClearRawDataArray runs
	/// when the entry is destroyed.
	/// </summary>
	private IndirectAccessMapping<MeshComponent, string, MeshDescriptor> MDM = new(
		x => x.Destroyed ? null : x.DataID
		, (MeshComponent x, ref MeshDescriptor y) => y = new(x, "")
		, (MeshComponent x, ref MeshDescriptor y) => y.ClearRawDataArray()
		, true);
	/// <summary>
	/// The hash key is built only from the creator key's MD and BS. On destruction the descriptor
	/// is freed and the slot is set to null.
	/// </summary>
	private DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor> RDM = new(
		x => new(x.MD, x.BS)
		, (ReferenceDescriptorCreatorKey_cl x, ref ReferenceDescriptor y) => y = new(x)
		, (ReferenceDescriptorCreatorKey_cl x, ref ReferenceDescriptor y) => { y.Free(); y = null; }
		, true);
	/// <summary>
	/// The key combines the material's hash code, the vertex descriptor and the block size. Parts
	/// whose values match on all three resolve to the same BatchData and therefore share batch
	/// meshes. Creating and destroying an entry goes through CreateBatchData and DestroyBatchData.
	/// </summary>
	private DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData> BatchDataMap = new(
		x => new(Material.GetMaterialHashCode(x.M.Handle), x.GVD, x.BS)
		, (BatchingUtils.HashKey_cl x, ref BatchData y) => GetInstance()?.CreateBatchData(x, ref y)
		, (BatchingUtils.HashKey_cl x, ref BatchData y) => GetInstance()?.DestroyBatchData(x, ref y)
		, false);
	/// <summary>
	/// Each block size is its own key and gets one child object under GenericBatchingGameObject,
	/// named after the enum value.
	/// </summary>
	private DirectAccessMapping<BatchingUtils.BlockSize_e, BatchingUtils.BlockSize_e, GameObject> GenericBatchingObjectMap = new(
		x => x
		, (BatchingUtils.BlockSize_e x, ref GameObject y) => GetInstance().CreateGenericBatchingObject(x, ref y)
		, (BatchingUtils.BlockSize_e x, ref GameObject y) => GetInstance().DestroyGenericBatchingObject(ref y)
		, true);
	/// <summary>
	/// 65535 is the largest value a 16-bit index can hold. The transfers write indices as U16, so
	/// vertex offsets must stay within this range.
	/// </summary>
	public static readonly int NUM_INDEX_PER_BATCH = 65535;
	public static int NUM_TRIANGLE_PER_BLOCK { get; set; } = 36;
	public static int NUM_VERTEX_PER_BLOCK { get; set; } = 72;
	public static int NUM_INDEX_PER_BLOCK { get; set; } = 108;
	public static int MAX_BATCH_PER_PART { get; set; } = 8;
	private static readonly int START_VERTEX_OFFSET = 1;
	/// <summary>
	/// CanSave is false, so the generated hierarchy is not persisted with the scene.
	/// </summary>
	protected override void OnCreate()
	{
		GenericBatchingGameObject = base.GameObject.AddGameObject(null, "GenericBatchingGameObject");
		GenericBatchingGameObject.CanSave = false;
	}

	/// <summary>
	/// GBCDM is cleared first, because collector data holds registrations in RDM and MDM. Those two
	/// maps are cleared only after it.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		GBCDM.Clear();
		RDM.Clear();
		MDM.Clear();
		GenericBatchingGameObject.Destroy();
		GenericBatchingGameObject = null;
	}

	public bool IsRegistered(GenericBatchingCollector gbc) => ((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc)this).IsRegistered(gbc);

	/// <summary>
	/// Calling this again for a registered collector does nothing. Addresses must be acquired
	/// before the transfer, because TransferValidData walks the address lists that
	/// AcquireBatchAddress builds.
	/// </summary>
	public void Register(GenericBatchingCollector gbc)
	{
		var registerFunc = (SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc) this;
		if (registerFunc.IsRegistered(gbc))
		{
			return;
		}
		registerFunc.Register(gbc);
		AcquireBatchAddress(((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)gbc).REG.V);
		TransferValidData(((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)gbc).REG.V);
	}
	/// <summary>
	/// This mirrors Register in reverse. Blocks are overwritten with invalid data while their
	/// addresses are still held, then the addresses are released, and only then is the registration
	/// removed.
	/// </summary>
	public void Unregister(GenericBatchingCollector gbc)
	{
		var registerFunc = (SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc) this;
		if (!registerFunc.IsRegistered(gbc))
		{
			return;
		}
		TransferInvalidData(((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)gbc).REG.V);
		ReleaseBatchAddress(((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)gbc).REG.V);
		registerFunc.Unregister(gbc);
	}
	public void AcquireBatchAddress(GenericBatchingCollectorData dbcd) => dbcd.AcquireBatchAddress();
	public void ReleaseBatchAddress(GenericBatchingCollectorData dbcd) => dbcd.ReleaseBatchAddress();
	/// <summary>
	/// An inactive collector keeps its addresses, but its blocks are collapsed by
	/// TransferInvalidData instead of being cleared.
	/// </summary>
	public void TransferData(GenericBatchingCollectorData dbcd)
	{
		if (dbcd == null) return;
		if (dbcd.GBC.Active)
		{
			TransferValidData(dbcd);
		}
		else
		{
			TransferInvalidData(dbcd);
		}
	}
	public void TransferValidData(GenericBatchingCollectorData dbcd) => dbcd.TransferValidData();
	public void TransferInvalidData(GenericBatchingCollectorData dbcd) => dbcd.TransferInvalidData();
	/// <summary>
	/// Only while play mode is stopped, each registered collector is asked to refresh its position
	/// through OnUpdatePositionInternal.
	/// </summary>
	public override void OnEditorUpdate()
	{
		if (base.World.PlayMode == PlayMode.Stopped)
		{
			var ar = GBCDM.GetAllKeys();
			for (int i = 0; i < ar.Length; i++)
			{
				GenericBatchingCollector o = ar[i];
				o.OnUpdatePositionInternal();
			}
		}
	}
	/// <summary>
	/// Called through CreateBatchData when BatchDataMap creates an entry. It registers the
	/// block-size parent first, so that Get returns an object to hang the material-named child on.
	/// The material is cloned, so disposing the descriptor's copy leaves the source material alone.
	/// The block config derives its counts from the enum's integer value: 10 triangles gives 30
	/// vertices and 30 indices per block.
	/// </summary>
	public void CreateBatchDescriptor(ref BatchDescriptor_cl BD, BatchingUtils.HashKey_cl hashKey)
	{
		var Material = hashKey.M;
		var GVD = hashKey.GVD;
		var intBlockSize = (int)hashKey.BS;
		GenericBatchingObjectMap.Register(hashKey.BS);
		var materialName = $"[{Material.Name}]";
		var GO = GenericBatchingObjectMap.Get(hashKey.BS).V.AddGameObject(null, materialName);
		GO.CanSave = false;
		BD = new()
		{
			OBJECT = GO,
			MATERIAL = Material.Clone(true),
			GVD = GVD,
			BatchConfig =
			{
				MAX_BLOCK_PER_BATCH = int.MaxValue,
				BlockConfig =
				{
					NUM_TRIANGLE_PER_BLOCK = intBlockSize,
					NUM_VERTEX_PER_BLOCK = intBlockSize * 3,
					NUM_INDEX_PER_BLOCK = intBlockSize * 3,
				},
			},
			MemoryConfig =
			{
				USE_SINGLE_BUFFER = false,
				USE_UNBIND_BUFFER = false,
			},
		};
	}
	/// <summary>
	/// Undoes CreateBatchDescriptor. It disposes the cloned material, destroys the child object,
	/// and ends by unregistering the block size that was registered on creation.
	/// </summary>
	public void DestroyBatchDescriptor(ref BatchDescriptor_cl BD, BatchingUtils.HashKey_cl hashKey)
	{
		BD.MATERIAL.Dispose();
		BD.OBJECT.Destroy();
		BD.MATERIAL = null;
		BD.OBJECT = null;
		BD = null;
		GenericBatchingObjectMap.Unregister(hashKey.BS);
	}
	public void CreateBatchData(BatchingUtils.HashKey_cl hashKey, ref BatchData batchData)
	{
		BatchDescriptor_cl BD = null;
		CreateBatchDescriptor(ref BD, hashKey);
		batchData = new(BD);
	}
	/// <summary>
	/// BD is taken before batchData.Clear() and passed on for destruction. The ref is nulled so the
	/// map's slot no longer points at the freed data.
	/// </summary>
	public void DestroyBatchData(BatchingUtils.HashKey_cl hashKey, ref BatchData batchData)
	{
		var BD = batchData.BD;
		batchData.Clear();
		DestroyBatchDescriptor(ref BD, hashKey);
		batchData = null;
	}
	/// <summary>
	/// The constructor of BatchingDescriptor_cl registers a BatchData for each part of the
	/// reference descriptor.
	/// </summary>
	public void RegisterBatchingDescriptor(ReferenceDescriptor rd, ref BatchingDescriptor_cl bd) => bd = new(rd);
	public void UnregisterBatchingDescriptor(ReferenceDescriptor rd, ref BatchingDescriptor_cl bd)
	{
		bd.Free();
		bd = null;
	}
	SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData> SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc.MAP => GBCDM;
	bool SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc.IsRegistered(GenericBatchingCollector o) => GBCDM.IsRegistered(o);
	/// <summary>
	/// Registers only when the collector has no REG yet, so a repeated call does not add it twice.
	/// </summary>
	void SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc.Register(GenericBatchingCollector o)
	{
		if (((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)o).REG == null)
		{
			GBCDM.Register(o);
		}
	}
	void SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IRegisterFunc.Unregister(GenericBatchingCollector o)
	{
		if (((SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IKey)o).REG != null)
		{
			GBCDM.Unregister(o);
		}
	}
	IndirectAccessMapping<MeshComponent, string, MeshDescriptor> IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.MAP => MDM;
	bool IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.IsRegistered(MeshComponent o) => MDM.IsRegistered(o);
	/// <summary>
	/// The caller's slot receives the registration that MDM.Register returns. A non-null slot means
	/// the component is already registered.
	/// </summary>
	void IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.Register(MeshComponent o, ref IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue reg)
	{
		if (reg == null)
		{
			reg = MDM.Register(o);
		}
	}
	/// <summary>
	/// The slot is overwritten with what MDM.Unregister returns, which is how callers' arrays are
	/// emptied.
	/// </summary>
	void IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc.Unregister(MeshComponent o, ref IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue reg)
	{
		if (reg != null)
		{
			reg = MDM.Unregister(o);
		}
	}
	DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor> DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc.MAP => RDM;
	bool DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc.IsRegistered(ReferenceDescriptorCreatorKey_cl o) => RDM.IsRegistered(o);
	/// <summary>
	/// Same guard pattern as MDM: a filled slot is left untouched.
	/// </summary>
	void DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc.Register(ReferenceDescriptorCreatorKey_cl o, ref DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.AccessRegistry reg)
	{
		if (reg == null)
		{
			reg = RDM.Register(o);
		}
	}
	void DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc.Unregister(ReferenceDescriptorCreatorKey_cl o, ref DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.AccessRegistry reg)
	{
		if (reg != null)
		{
			reg = RDM.Unregister(o);
		}
	}
	DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData> DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc.MAP => BatchDataMap;
	bool DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc.IsRegistered(BatchingUtils.HashKey_cl o) => BatchDataMap.IsRegistered(o);
	/// <summary>
	/// SourceData and BatchingDescriptor_cl pass their own array elements by ref here, so the
	/// registry lands directly in their arrays.
	/// </summary>
	void DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc.Register(BatchingUtils.HashKey_cl o, ref DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.AccessRegistry reg)
	{
		if (reg == null)
		{
			reg = BatchDataMap.Register(o);
		}
	}
	void DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc.Unregister(BatchingUtils.HashKey_cl o, ref DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.AccessRegistry reg)
	{
		if (reg != null)
		{
			reg = BatchDataMap.Unregister(o);
		}
	}
	/// <summary>
	/// Invoked by GenericBatchingObjectMap when a block size is first registered.
	/// </summary>
	public void CreateGenericBatchingObject(BatchingUtils.BlockSize_e bs, ref GameObject o) => o = GenericBatchingGameObject.AddGameObject(null, bs.ToString());
	public void DestroyGenericBatchingObject(ref GameObject o)
	{
		o.Destroy();
		o = null;
	}
	#endregion
	#region Maping
	/// <summary>
	/// Holds one BatchDataMap registry for each part of a reference descriptor. The registry array
	/// is indexed by part id, the same index TransferDescriptor_cl uses.
	/// </summary>
	public class BatchingDescriptor_cl
	{
		public ReferenceDescriptor RD { get; } = null;
		private DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.AccessRegistry[] bd_reg = null;
		public DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.AccessRegistry[] BD_REG() => bd_reg;
		/// <summary>
		/// The array is sized by the cooked data count, and the loop fills it by raw data index.
		/// Slots beyond the raw count stay null, and the address code skips null slots.
		/// </summary>
		public BatchingDescriptor_cl(ReferenceDescriptor rd)
		{
			RD = rd;
			var MD = rd.RDCK.MD;
			bd_reg = new DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.AccessRegistry[rd.CookedDataArray.Length];
			for (int i = 0; i < MD.RawDataArray.Length; i++)
			{
				var RD = MD.RawDataArray[i];
				var hashKey = new BatchingUtils.HashKey_cl(RD.MATERIAL, RD.GVD, rd.RDCK.BS);
				((DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc)GetInstance()).Register(hashKey, ref bd_reg[i]);
			}
		}
		/// <summary>
		/// Free nulls bd_reg, so the finalizer does nothing after an explicit Free.
		/// </summary>
		~BatchingDescriptor_cl()
		{
			Free();
		}
		/// <summary>
		/// Each slot's O is read before Unregister, because Unregister replaces the slot passed by
		/// ref.
		/// </summary>
		public void Free()
		{
			if (bd_reg != null)
			{
				for (int i = 0; i < bd_reg.Length; i++)
				{
					var hashKey = bd_reg[i].O;
					((DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>.IRegisterFunc)GetInstance()).Unregister(hashKey, ref bd_reg[i]);
				}

				bd_reg = null;
			}
		}
	}
	/// <summary>
	/// Belongs to one mesh component. It keeps, per part, a list with one batch address per
	/// partition entry, and writes that component's geometry into the addressed blocks using its
	/// GameObject's world transform.
	/// </summary>
	public class TransferDescriptor_cl
	{
		private GameObject GO { get; } = null;
		private BatchingDescriptor_cl BD { get; } = null;
		public List<BatchAddress_cl>[] BDLA() => BatchAddressListArray;
		private List<BatchAddress_cl>[] BatchAddressListArray = null;
		public TransferDescriptor_cl(BatchingDescriptor_cl bd, GameObject go)
		{
			this.BD = bd;
			this.GO = go;
			BatchAddressListArray = new List<BatchAddress_cl>[BD.BD_REG().Length];
		}
		/// <summary>
		/// Each part's list is rebuilt as nulls sized to PartitionDataMap.Count. Only non-null
		/// partitions get an address. For example, a part with partitions [a, null, b] ends with
		/// [address, null, address].
		/// </summary>
		public void AcquireBatchAddress()
		{
			var RD = BD.RD;
			var MD = RD.RDCK.MD;
			if (!(MD != null && RD != null) || BD == null) return;
			if (!(MD.RawDataArray != null && RD.CookedDataArray != null) || BD.BD_REG() == null) return;
			for (var partId = 0; partId < BatchAddressListArray.Length; partId++)
			{
				if (BD.BD_REG()[partId] == null) continue;
				var batchData = BD.BD_REG()[partId].V;
				var cookedData = RD.CookedDataArray[partId];
				var partitionDataMap = cookedData.PartitionDataMap;
				BatchAddressListArray[partId] = Enumerable.Repeat((BatchAddress_cl)null, partitionDataMap.Count).ToList();
				var batchAddressList = BatchAddressListArray[partId];
				for (int i = 0; i < partitionDataMap.Count; i++)
				{
					var vertexIndexMap = partitionDataMap[i];
					if (vertexIndexMap == null) continue;
					if (batchAddressList[i] == null)
					{
						batchAddressList[i] = batchData.AcquireBatchAddress(false);
					}
				}
			}
		}
		/// <summary>
		/// Each address is handed back through RelinquishBatchingKeyID and then nulled. A second
		/// call therefore finds nothing to release.
		/// </summary>
		public void ReleaseBatchAddress()
		{
			var RD = BD.RD;
			var MD = RD.RDCK.MD;
			if (!(MD != null && RD != null) || BD == null) return;
			if (!(MD.RawDataArray != null && RD.CookedDataArray != null) || BD.BD_REG() == null) return;
			for (var partId = 0; partId < BatchAddressListArray.Length; partId++)
			{
				if (BD.BD_REG()[partId] == null) continue;
				var batchData = BD.BD_REG()[partId].V;
				var batchAddressList = BatchAddressListArray[partId];
				for (int i = 0; i < batchAddressList.Count; i++)
				{
					if (batchAddressList[i] != null)
					{
						batchData.RelinquishBatchingKeyID(batchAddressList[i]);
						batchAddressList[i] = null;
					}
				}
			}
		}
		/// <summary>
		/// Writes one block. The address gives the batch mesh and the block slot, and a value of -1
		/// in either means there is nothing to write. The block's first vertex is vertexOffset =
		/// blockIndex × VertexPerBlock; block 2 with 30 vertices per block starts at 60. Vertices
		/// are assembled at the start of the shared VERTICES scratch buffer and uploaded to that
		/// offset.
		/// </summary>
		public void TransferValidData(int partId, int blockId)
		{
			var RD = BD.RD;
			var MDA = RD.RDCK.MD;
			var BA = BatchAddressListArray[partId][blockId];
			if (BA == null) return;
			var meshId = BA.MeshId;
			var blockIndex = BA.BlockId;
			if (meshId == -1 || blockIndex == -1) return;
			var rawData = MDA.RawDataArray[partId];
			var cookedData = RD.CookedDataArray[partId];
			var vertexIndexMap = cookedData.PartitionDataMap[blockId];
			var batchData = BD.BD_REG()[partId].V;
			var batchMesh = batchData.BatchMeshList[meshId];
			var SGVD = new BatchingUtils.SafeGlitchVertexDescriptor(batchMesh.BD.GVD);
			// get batch mesh
			var bm = batchMesh.MESH.GetPart(0);
			var vim = vertexIndexMap.VertexMap;
			var vertexOffset = blockIndex * batchMesh.VertexPerBlock;
			var startVertexOffset = 0;
			var VERTICES = batchData.VERTICES;
			// tool mesh render invalid the first vertex, so graident pattern's result started at second. 
			var tmpIndex = SGVD.FieldAttributesReverseMap[(int)VertexAttributes.Position];
			// The reverse map gives the position field's index. An index past FieldCount, or one
			// whose attribute is not Position, means the descriptor has no position field, and the
			// far-away first vertex is skipped.
			if (tmpIndex < SGVD.FieldCount)// Vertex descriptor have Position data
			{
				var tmpAttrib = (VertexAttributes)SGVD.FieldAttributes[tmpIndex];
				if (tmpAttrib == VertexAttributes.Position)
				{
					var tmpOffset = (int)SGVD.FieldOffsets[tmpIndex];
					var tmpVector = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1);
					var tmpArray = ByteArrayUtils.Vector4ToByteArray(tmpVector, VertexAttributeTypes.Float, (int)SGVD.FieldTypesSizes[tmpIndex], (int)SGVD.FieldArraySizes[tmpIndex]);
					Buffer.BlockCopy(tmpArray, 0, VERTICES, tmpOffset, (int)(SGVD.FieldTypesSizes[tmpIndex] * SGVD.FieldArraySizes[tmpIndex]));
				}
			}
			// One pass per vertex attribute field. A field with no source array is skipped, except
			// InstanceId, whose value is generated rather than copied.
			for (int k = 0; k < rawData.VERTICES.Length; k++)
			{
				var va = (VertexAttributes)SGVD.FieldAttributes[k];
				var vt = (VertexAttributeTypes)SGVD.FieldTypes[k];
				var vstride = (int)SGVD.FieldTypesSizes[k];
				var vbalength = (int)SGVD.FieldArraySizes[k];
				var vTotalLength = vstride * vbalength;
				var tmp = rawData.VERTICES[k];
				if (tmp == null && va != VertexAttributes.InstanceId) continue;
				for (int j = 0; j < vim.Length; j++)
				{
					var vertexIndex = vim[j];
					// vim maps source vertex j to its slot within the block. A value of -1, or a
					// slot past VertexPerBlock, drops that vertex.
					if (vertexIndex != -1 && vertexIndex < batchMesh.VertexPerBlock)
					{
						var sbase = j;
						var dbase = vertexIndex;
						// The destination is interleaved: slot × VertexSize + field offset. Slot 3
						// with a 32-byte vertex and a 12-byte field offset lands at byte 108.
						var dstOffset = dbase * (int)SGVD.VertexSize + (int)SGVD.FieldOffsets[k];
						#region Vertex Patching
						// The block index is stored as a float, so the shader side can tell blocks
						// apart within a batch.
						if (va == VertexAttributes.InstanceId)
						{
							var blockIndexBytes = BitConverter.GetBytes((float)blockIndex);
							Buffer.BlockCopy(blockIndexBytes, 0, VERTICES, dstOffset, vTotalLength);
						}
						else if (va == VertexAttributes.Position)
						{
							// Setting W to 1 lets the world matrix's translation apply, so
							// positions are baked into world space for the shared mesh.
							var positionVec4 = ByteArrayUtils.ByteArrayToVector4(tmp, sbase * vTotalLength, vt, vstride, vbalength);
							positionVec4.W = 1;
							var worldMatrix = GO.GetWorldTransformMatrix();
							var positionVec4New = worldMatrix * positionVec4;
							var outputArray = ByteArrayUtils.Vector4ToByteArray(positionVec4New, vt, vstride, vbalength);
							Buffer.BlockCopy(outputArray, 0, VERTICES, dstOffset, vstride * vbalength);
						}
						else
						{
							// Source arrays are tightly packed per attribute, so vertex j starts
							// at j × the field's total byte length.
							Buffer.BlockCopy(tmp, sbase * vTotalLength, VERTICES, dstOffset, vTotalLength);
						}
						#endregion
					}
				}
			}
			((MeshComponent.MeshPartInternal)bm).SetVertices(VERTICES, batchData.BD.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK, (int)SGVD.VertexSize, startVertexOffset, vertexOffset);

			// Each index in the block is the partition's local index plus vertexOffset. Slots
			// beyond the partition's indices are padded with vertexOffset, which gives degenerate
			// triangles. With iim [0,1,2], offset 60 and 6 indices per block, the result is
			// [60,61,62,60,60,60]. The ushort cast wraps any sum above 65535.
			var iim = vertexIndexMap.IndexMap;
			var indexOffset = blockIndex * batchMesh.IndexPerBlock;
			var startIndexOffset = 0;
			var INDICES = batchData.INDICES;
			var indiceType = MeshIndexOptions.U16;
			// fill data
			for (int k = 0; k < batchMesh.IndexPerBlock; k++)
			{
				var kp = (ushort)k;
				if (k < iim.Length)
				{
					INDICES[kp] = (ushort)(iim[k] + vertexOffset);
				}
				else
				{
					INDICES[kp] = (ushort)(vertexOffset);
				}
			}
			((MeshComponent.MeshPartInternal)bm).SetIndices(INDICES, batchData.BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, startIndexOffset, indexOffset, indiceType);
		}
		/// <summary>
		/// Every part's list must already exist, so AcquireBatchAddress has to run first; a null
		/// list would fail here.
		/// </summary>
		public void TransferValidData()
		{
			for (var partId = 0; partId < BatchAddressListArray.Length; partId++)
			{
				var batchAddressList = BatchAddressListArray[partId];
				for (int i = 0; i < batchAddressList.Count; i++)
				{
					TransferValidData(partId, i);
				}
			}
		}
		/// <summary>
		/// Hides a block without releasing its address. If field 0 is the position, the far-away
		/// first vertex is uploaded. Every index in the block is then set to vertexOffset,
		/// collapsing all of its triangles to one point.
		/// </summary>
		public void TransferInvalidData(int partId, int blockId)
		{
			var RD = BD.RD;
			var BA = BatchAddressListArray[partId][blockId];
			if (BA == null) return;
			var meshId = BA.MeshId;
			var blockIndex = BA.BlockId;
			if (meshId == -1 || blockIndex == -1) return;
			var batchData = BD.BD_REG()[partId].V;
			var batchMesh = batchData.BatchMeshList[meshId];
			var SGVD = new BatchingUtils.SafeGlitchVertexDescriptor(batchMesh.BD.GVD);
			// get batch mesh
			var bm = batchMesh.MESH.GetPart(0);
			var vertexOffset = blockIndex * batchMesh.VertexPerBlock;
			var startVertexOffset = 0;
			// Only field 0 is examined as a possible position, unlike the reverse-map lookup used
			// for valid data.
			var tmpIndex = 0;
			var VERTICES = batchData.VERTICES;
			var tmpAttrib = (VertexAttributes)SGVD.FieldAttributes[tmpIndex];
			if (tmpAttrib == VertexAttributes.Position)
			{
				var tmpVector = new Vector4(float.MaxValue, float.MaxValue, float.MaxValue, 1);
				// tool mesh render invalid the first vertex, so graident pattern's result started at second. 
				var tmpArray = ByteArrayUtils.Vector4ToByteArray(tmpVector, VertexAttributeTypes.Float, (int)SGVD.FieldTypesSizes[tmpIndex], (int)SGVD.FieldArraySizes[tmpIndex]);
				var tmpOffset = (int)SGVD.FieldOffsets[tmpIndex];
				Buffer.BlockCopy(tmpArray, 0, VERTICES, tmpOffset, (int)(SGVD.FieldTypesSizes[tmpIndex] * SGVD.FieldArraySizes[tmpIndex]));
				((MeshComponent.MeshPartInternal)bm).SetVertices(VERTICES, batchData.BD.BatchConfig.BlockConfig.NUM_VERTEX_PER_BLOCK, (int)SGVD.VertexSize, startVertexOffset, vertexOffset);
			}

			var indexOffset = blockIndex * batchMesh.IndexPerBlock;
			var startIndexOffset = 0;
			var INDICES = batchData.INDICES;
			var indiceType = MeshIndexOptions.U16;
			// fill data
			for (int k = 0; k < batchMesh.IndexPerBlock; k++)
			{
				INDICES[k] = (ushort)(vertexOffset);
			}
			((MeshComponent.MeshPartInternal)bm).SetIndices(INDICES, batchData.BD.BatchConfig.BlockConfig.NUM_INDEX_PER_BLOCK, startIndexOffset, indexOffset, indiceType);
		}
		/// <summary>
		/// Like the valid pass, this needs the lists built by AcquireBatchAddress.
		/// </summary>
		public void TransferInvalidData()
		{
			for (var partId = 0; partId < BatchAddressListArray.Length; partId++)
			{
				var batchAddressList = BatchAddressListArray[partId];
				for (int i = 0; i < batchAddressList.Count; i++)
				{
					TransferInvalidData(partId, i);
				}
			}
		}
	}
	/// <summary>
	/// The per-collector value stored in GBCDM. It owns the SourceData and TargetData built for the
	/// collector's mesh components, and forwards address and transfer calls to TD.
	/// </summary>
	public class GenericBatchingCollectorData : SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>.IValue
	{
		#region Accessors
		public GenericBatchingCollector GBC { get; private set; }
		#endregion
		/// <summary>
		/// Three parallel arrays indexed by mesh component: the MDM slot, the RDM slot, and the
		/// component's GameObject.
		/// </summary>
		public class SourceData
		{
			#region Accessors
			private IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue[] md_reg = null;
			public IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue[] MD_REG() => md_reg;
			private DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.AccessRegistry[] rd_reg = null;
			public DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.AccessRegistry[] RD_REG() => rd_reg;
			private GameObject[] go_reg = null;
			public GameObject[] GO_REG() => go_reg;
			#endregion
			public SourceData(MeshComponent[] MeshComponentArray, BatchingUtils.BlockSize_e bs)
			{
				md_reg = new IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.ObjKeyValue[MeshComponentArray.Length];
				for (int i = 0; i < MeshComponentArray.Length; i++)
				{
					((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GenericBatchingManager.GetInstance()).Register(MeshComponentArray[i], ref md_reg[i]);
				}
				// Each reference descriptor key is built from the mesh descriptor just registered,
				// the block size and Max_Num_4. The MDM loop must therefore run first.
				rd_reg = new DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.AccessRegistry[md_reg.Length];
				for (int i = 0; i < md_reg.Length; i++)
				{
					var key = new ReferenceDescriptorCreatorKey_cl(md_reg[i].V, bs, BatchingUtils.MaxNumPartition_e.Max_Num_4);
					((DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc)GenericBatchingManager.GetInstance()).Register(key, ref rd_reg[i]);
				}
				go_reg = MeshComponentArray.Select(x => x.GameObject).ToArray();
			}
			~SourceData()
			{
				Free();
			}
			/// <summary>
			/// RDM entries are released before MDM entries, because each RDM key was built from the
			/// mesh descriptor that the MDM entry holds.
			/// </summary>
			public void Free()
			{
				if (rd_reg != null)
				{
					for (int i = 0; i < rd_reg.Length; i++)
					{
						((DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>.IRegisterFunc)GenericBatchingManager.GetInstance()).Unregister(rd_reg[i].O, ref rd_reg[i]);
					}
					rd_reg = null;
				}
				if (md_reg != null)
				{
					for (int i = 0; i < md_reg.Length; i++)
					{
						((IndirectAccessMapping<MeshComponent, string, MeshDescriptor>.IRegisterFunc)GenericBatchingManager.GetInstance()).Unregister(md_reg[i].O, ref md_reg[i]);
					}
					md_reg = null;
				}
			}
		}
		/// <summary>
		/// Index i pairs the batching descriptor and the transfer descriptor for the i-th mesh
		/// component, and uses that component's GameObject for the world transform.
		/// </summary>
		public class TargetData
		{
			private SourceData SD = null;
			private BatchingDescriptor_cl[] bda = null;
			public BatchingDescriptor_cl[] BDA() => bda;
			private TransferDescriptor_cl[] tda = null;
			public TransferDescriptor_cl[] TDA() => tda;
			public TargetData(SourceData sd)
			{
				SD = sd;
				var RD_REG = sd.RD_REG();
				var RDA = RD_REG.Select(x => x.V).ToArray();
				bda = new BatchingDescriptor_cl[RDA.Length];
				tda = new TransferDescriptor_cl[RDA.Length];
				for (int i = 0; i < RDA.Length; i++)
				{
					var rd = RDA[i];
					GenericBatchingManager.GetInstance().RegisterBatchingDescriptor(rd, ref bda[i]);
					tda[i] = new(bda[i], sd.GO_REG()[i]);
				}
			}
			~TargetData()
			{
				Free();
			}
			/// <summary>
			/// The reference descriptors are read again from SD inside the loop, so SD must not
			/// have been freed yet.
			/// </summary>
			public void Free()
			{
				if (bda != null)
				{
					for (int i = 0; i < bda.Length; i++)
					{
						var RD_REG = SD.RD_REG();
						var RDA = RD_REG.Select(x => x.V).ToArray();
						var rd = RDA[i];
						GenericBatchingManager.GetInstance().UnregisterBatchingDescriptor(rd, ref bda[i]);
					}
					bda = null;
				}
				tda = null;
			}
			public void AcquireBatchAddress()
			{
				for (int j = 0; j < tda.Length; j++)
				{
					tda[j].AcquireBatchAddress();
				}
			}
			public void ReleaseBatchAddress()
			{
				for (int j = 0; j < tda.Length; j++)
				{
					tda[j].ReleaseBatchAddress();
				}
			}
			public void TransferValidData()
			{
				for (int j = 0; j < tda.Length; j++)
				{
					tda[j].TransferValidData();
				}
			}
			public void TransferInvalidData()
			{
				for (int j = 0; j < tda.Length; j++)
				{
					tda[j].TransferInvalidData();
				}
			}
		}
		public SourceData SD;
		public TargetData TD;
		/// <summary>
		/// Without a MeshComponentManager, an empty array is used, so SD and TD hold nothing and
		/// every later call loops over nothing. The block size is always Num_Primitive_64.
		/// </summary>
		public void Init(GenericBatchingCollector gbc)
		{
			var mcm = MeshComponentManager.GetInstance();
			GBC = gbc;

			var MCA = mcm?.GetMeshComponentArray(GBC) ?? Array.Empty<MeshComponent>();
			SD = new(MCA, BatchingUtils.BlockSize_e.Num_Primitive_64);
			TD = new(SD);
		}
		/// <summary>
		/// TD is freed before SD, because TargetData.Free reads SD's reference descriptor slots.
		/// </summary>
		public void Deinit(GenericBatchingCollector gbc)
		{
			TD.Free();
			TD = null;
			SD.Free();
			SD = null;
		}
		public void AcquireBatchAddress() => TD.AcquireBatchAddress();
		public void ReleaseBatchAddress() => TD.ReleaseBatchAddress();
		public void TransferValidData() => TD.TransferValidData();
		public void TransferInvalidData() => TD.TransferInvalidData();
	}
	#endregion
	#region Fast Access
	/// <summary>
	/// A nonzero level is passed to the base class one level lower. Tokens 1 to 6 assign the
	/// matching fields. Tokens 7 to 10 name the read-only MAP properties and are ignored. Any other
	/// token throws.
	/// </summary>
	void IFastAccess.SetFastValue(int token, int level, object value)
	{
		if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
		switch (token)
		{
			case 7:
			case 8:
			case 9:
			case 10:
				break;
			case 1:
				GenericBatchingGameObject = (GameObject)value; break;
			case 2:
				GBCDM = (SafeAccessMapping<GenericBatchingCollector, GenericBatchingCollectorData>)value; break;
			case 3:
				MDM = (IndirectAccessMapping<MeshComponent, string, MeshDescriptor>)value; break;
			case 4:
				RDM = (DirectAccessMapping<ReferenceDescriptorCreatorKey_cl, ReferenceDescriptorHashKey_cl, ReferenceDescriptor>)value; break;
			case 5:
				BatchDataMap = (DirectAccessMapping<BatchingUtils.HashKey_cl, BatchingUtils.SafeHashKey_cl, BatchData>)value; break;
			case 6:
				GenericBatchingObjectMap = (DirectAccessMapping<BatchingUtils.BlockSize_e, BatchingUtils.BlockSize_e, GameObject>)value; break;
			default: throw new FastAccessException(token);
		}
	}

	/// <summary>
	/// A token table built on first use. Tokens 1 to 6 are fields, and 7 to 10 are the explicit MAP
	/// properties.
	/// </summary>
	private static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;
	/// <summary>
	/// Synchronized on a static method locks the type, so the table is built only once. A key that
	/// is not found is looked up in Component one level up. A key that is found has the level ORed
	/// into bits 24 and above: token 3 at level 2 gives 3 | (2 &lt;&lt; 24) = 33554435.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
	protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level) { if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(10) { { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "GenericBatchingGameObject"), 1 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "GBCDM"), 2 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "MDM"), 3 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "RDM"), 4 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "BatchDataMap"), 5 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "GenericBatchingObjectMap"), 6 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "Game.Utils.SafeAccessMapping<Game.Components.Graphics._3D.GenericBatchingCollector,Game.Components.Graphics._3D.GenericBatchingManager.GenericBatchingCollectorData>.IRegisterFunc.MAP"), 7 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "Game.Utils.IndirectAccessMapping<Ixtarex.Engine.MeshComponent,System.String,Game.Components.Graphics._3D.MeshDescriptor>.IRegisterFunc.MAP"), 8 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "Game.Utils.DirectAccessMapping<Game.Components.Graphics._3D.ReferenceDescriptorCreatorKey_cl,Game.Components.Graphics._3D.ReferenceDescriptorHashKey_cl,Game.Components.Graphics._3D.ReferenceDescriptor>.IRegisterFunc.MAP"), 9 }, { new FastTokenKey("[Game.dll]Game.Components.Graphics._3D.GenericBatchingManager", "Game.Utils.DirectAccessMapping<Game.Components.Graphics._3D.BatchingUtils.HashKey_cl,Game.Components.Graphics._3D.BatchingUtils.SafeHashKey_cl,Game.Components.Graphics._3D.BatchData>.IRegisterFunc.MAP"), 10 } }; if (!__FastAccessMap.TryGetValue(fastTokenKey, out var v)) v = Component.GetFastTokenAtLevel(fastTokenKey, level + 1); else v |= level << 24; return v; }
	#endregion
}
