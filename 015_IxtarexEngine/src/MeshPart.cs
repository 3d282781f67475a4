/*
 * Typed access to the parts of a mesh component: the plain part takes an optional vertex type, and
 * the generic part fixes that type to T.
 */
using System;

using Ixtarex.Aspects;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public class MeshPart : MeshComponent.MeshPartInternal
	{
		internal MeshPart(MeshComponent meshComponent, int partIndex, Type vertexType = null) : base(meshComponent, partIndex, vertexType)
		{
		}
	}

	public class MeshPart<T> : MeshPart where T : struct
	{
		internal MeshPart(MeshComponent meshComponent, int partIndex) : base(meshComponent, partIndex, typeof(T))
		{
		}

		/// <summary>
		/// T is a struct, so vertex arrays are accepted only in that element type.
		/// </summary>
		public void SetVertices(T[] vertices, MeshVertexOptions options = MeshVertexOptions.None)
		{
			base.SetVertices(vertices, options);
		}
	}
}
