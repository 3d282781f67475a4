/*
 * Sorts primitive types into indexed, triangle, line, point and strip groups, and gives the vertex
 * count of one primitive.
 */
namespace Ixtarex.Engine
{
	public static class PrimitiveTypeExtensions
	{
		public static bool IsIndexed(this PrimitiveType type) { return (type == PrimitiveType.IndexedTriangleList || type == PrimitiveType.IndexedLineList || type == PrimitiveType.IndexedLineStripList); }
		public static bool IsTriangle(this PrimitiveType type) { return (type == PrimitiveType.IndexedTriangleList || type == PrimitiveType.TriangleList); }
		/// <summary>
		/// The indexed line strip counts as a line as well as indexed.
		/// </summary>
		public static bool IsLine(this PrimitiveType type) { return (type == PrimitiveType.IndexedLineList || type == PrimitiveType.LineList || type == PrimitiveType.IndexedLineStripList); }
		public static bool IsPoint(this PrimitiveType type) { return (type == PrimitiveType.PointList); }
		/// <summary>
		/// Triangles give 3 and lines give 2, strips included, so IndexedLineStripList yields 2;
		/// PointList and any other type give 1.
		/// </summary>
		public static int Size(this PrimitiveType type) { return IsTriangle(type) ? 3 : (IsLine(type) ? 2 : 1); }
		/// <summary>
		/// Only the indexed line strip counts as a strip; every list type returns false.
		/// </summary>
		public static bool IsStrip(this PrimitiveType type) { return type == PrimitiveType.IndexedLineStripList; }
	}
}
