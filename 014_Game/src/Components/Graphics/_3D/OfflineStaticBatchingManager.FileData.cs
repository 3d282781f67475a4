/*
 * Turns the batching targets in TargetDataList into FileData records in FileDataList, the form the
 * stream extensions write to the baked file. For each target, the material's technique attribute
 * names and parameters are recorded, and parameters become typed ParameterFileData. The target's
 * parts in MPO are then walked in order and handed out to the batches in VIP by each batch's
 * PartCount. Vertex data is split into one byte stream per attribute, and indices are shifted past
 * the vertices of earlier parts in the same batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Engine;

namespace Game.Components.Graphics._3D
{
	public partial class OfflineStaticBatchingManager
	{
		/// <summary>
		/// Turns each batched material of TargetDataList into the section the baked file holds: the
		/// material and its technique's parameters, and one geometry per batch of parts, its
		/// vertices one stream per technique attribute and its indices moved past the vertices of
		/// the parts before.
		/// </summary>
		public void CreateFileDataList()
		{
			// Earlier results are dropped first, so calling this again replaces the list instead
			// of appending duplicates.
			ClearFileDataList();

			foreach (var td in TargetDataList)
			{
				var matDescr = td.MAT.GetCurrentTechniqueAttributeDescriptor();
				var customVD = BatchingUtils.CreateBatchedVertexDescriptorFromTechniqueAttributeDescriptor(matDescr);
				int attributeCount = (int)matDescr.Count;

				var fd = new Game.Utils.FileData.RenderFileData();
				fd.MaterialName = td.MAT.Name;
				fd.MaterialFile = td.MAT.FileName;
				fd.MaterialTechnique = td.MAT.CurrentTechnique;
				// Only the first Count names are kept so names line up one-to-one with the
				// attribute streams; a null Name yields an empty array.
				fd.TAD = matDescr.Name?.Take(attributeCount).ToArray() ?? new string[0];
				fd.PFD = td.MAT.GetCurrentTechniqueParameters().Select(name => CreateParameterFileData(td.MAT, name)).ToArray();
				fd.GFD = new Game.Utils.FileData.GeometryFileData[td.VIP.Count];

				// Not reset per batch: batches take MPO parts in sequence. With PartCounts 2 and 3
				// and five triangle parts, batch 0 gets parts 0–1 and batch 1 gets parts 2–4.
				int partIndex = 0;
				for (int j = 0; j < td.VIP.Count; ++j)
				{
					var vip = td.VIP[j];
					var streams = new List<byte>[attributeCount];
					for (int k = 0; k < attributeCount; ++k)
					{
						streams[k] = new List<byte>();
					}
					var indices = new List<ushort>(vip.IndexCount);
					int vertexBase = 0;

					// p counts only accepted parts, while partIndex counts every part visited. If
					// MPO runs out first, the batch ends with fewer parts than PartCount.
					for (int p = 0; p < vip.PartCount && partIndex < td.MPO.Count; ++partIndex)
					{
						MeshPart mp = td.MPO[partIndex].MC.GetPart(td.MPO[partIndex].PartId);
						// Parts that are not triangles are in no batch.
						if (!IsTrianglePart(mp))
						{
							// A skipped part still advances partIndex but not p, so it does not
							// use up a slot of the batch.
							continue;
						}

						for (int k = 0; k < attributeCount; ++k)
						{
							// Bytes per vertex for this attribute; for example, 3 floats of 4
							// bytes give 12.
							int elementSize = customVD.FieldArraySizes[k] * customVD.FieldTypesSizes[k];
							var attribute = (VertexAttributes)matDescr.Type[k];
							byte[] vertices = null;
							if (mp.HasAttribute(attribute))
							{
								mp.GetVertices(attribute, out vertices, out _, out _);
							}
							// The stream is sized for every vertex even when the part lacks the
							// attribute. A missing attribute stays zero, a short source leaves a
							// zero tail and a longer one is cut, so all streams keep the same
							// vertex count.
							var stream = new byte[elementSize * mp.VertexCount];
							if (vertices != null)
							{
								Buffer.BlockCopy(vertices, 0, stream, 0, Math.Min(vertices.Length, stream.Length));
							}
							streams[k].AddRange(stream);
						}

						foreach (var index in GetTriangleListIndices(mp))
						{
							// Indices are shifted by the vertices already added. If the first part
							// had 100 vertices, index 5 of the second part becomes 105.
							indices.Add((ushort)(index + vertexBase));
						}
						vertexBase += mp.VertexCount;
						++p;
					}

					// The batch's vertex count is the sum over the parts actually accepted.
					fd.GFD[j].VertexCount = vertexBase;
					fd.GFD[j].IndexCount = indices.Count;
					fd.GFD[j].Vertices = streams.Select(s => s.ToArray()).ToArray();
					fd.GFD[j].Indices = indices.ToArray();
				}

				FileDataList.Add(fd);
			}
		}

		private static bool IsTrianglePart(MeshPart mp)
		{
			return mp.PrimitiveType.IsTriangle();
		}

		private static IEnumerable<int> GetTriangleListIndices(MeshPart mp)
		{
			var source = mp.GetIndices<ushort>();
			// Yields at most PrimitiveCount × 3 indices, so extra entries in the index buffer are
			// ignored and a shorter buffer yields fewer.
			for (int i = 0; i < mp.PrimitiveCount * 3 && i < source.Length; ++i)
			{
				yield return source[i];
			}
		}

		private static Game.Utils.FileData.ParameterFileData CreateParameterFileData(Material material, string name)
		{
			// The value's runtime type picks the type string that ReadParameter and Write
			// recognise.
			var parameter = material.GetParameter(name);
			var fd = new Game.Utils.FileData.ParameterFileData { NAME = name };
			var type = parameter.GetValueType();

			if (type == typeof(int))
			{
				fd.TYPE = "Integer";
				fd.PARAM_int = parameter.GetInt();
			}
			else if (type == typeof(float))
			{
				fd.TYPE = "Float";
				fd.PARAM_float = parameter.GetFloat();
			}
			else if (type == typeof(Vector2))
			{
				fd.TYPE = "Vector2";
				fd.PARAM_Vector2 = parameter.GetVector2();
			}
			else if (type == typeof(Vector3))
			{
				fd.TYPE = "Vector3";
				fd.PARAM_Vector3 = parameter.GetVector3();
			}
			else if (type == typeof(Vector4))
			{
				fd.TYPE = "Vector4";
				fd.PARAM_Vector4 = parameter.GetVector4();
			}
			else if (type == typeof(Color))
			{
				fd.TYPE = "Color";
				fd.PARAM_Color = parameter.GetColor();
			}
			else if (type == typeof(Color32))
			{
				fd.TYPE = "Color32";
				fd.PARAM_Color32 = parameter.GetColor32();
			}
			else if (type == typeof(Matrix4))
			{
				fd.TYPE = "Matrix4";
				fd.PARAM_Matrix4 = parameter.GetMatrix4();
			}
			else if (typeof(Texture).IsAssignableFrom(type))
			{
				fd.TYPE = "Texture2D";
				// A missing texture gets the same "[NULL]" text the stream writer uses.
				fd.PARAM_Texture2D = parameter.GetTexture()?.Name ?? "[NULL]";
			}
			else
			{
				// An unrecognised type keeps its CLR name with no value, and the writer and reader
				// then store nothing after it. A null type gives an empty string.
				fd.TYPE = type?.Name ?? "";
			}

			return fd;
		}
	}
}
