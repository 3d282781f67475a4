using System;
using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Propagates actions to be done upon the attached <see cref="IndexBuffer"/> to the engine's core.
    /// </summary>
    public enum MeshIndexOptions
    {
        /// <summary>
        /// No action to be taken.
        /// </summary>
        None = 0,

        /// <summary>
        /// Force the <see cref="IndexBuffer"/> to be read again from the system and transfered to the device.
        /// </summary>
        Translate = 1 << 0,

        /// <summary>
        /// Force the <see cref="IndexBuffer"/> to be read again from the system and transfered to the device and the binding status of the device memory
        /// to be checked to detect any corruptions.
        /// </summary>
        Bind = 1 << 1,
        NoCopy = 1 << 2,
        U16 = 1 << 3,
        DynamicIndices = 1 << 4,
        RecalculateBounds = 1 << 5,
        E_NoOptimize = 1 << 6,
    }
    
    /// <summary>
    /// Propagates actions to be done upon <see cref="Mesh"/> to the engine's core.
    /// </summary>
    public enum MeshVertexOptions
    {
        /// <summary>
        /// No action to be taken.
        /// </summary>
        None = 0,

        /// <summary>
        /// Force the <see cref="VertexSegment"/> to be read again from the system and transfered to the device.
        /// </summary>
        Bind = 1 << 0,
    }

    /// <summary>
    /// Pairs a reflected vertex struct field with its attribute. Offset is the field's byte
    /// position in the vertex layout.
    /// </summary>
    public struct VertexFieldInfo
    {
        public System.Reflection.FieldInfo FieldInfo;
        public VertexAttribute Attribute;
        public int Offset;
    }

    /// <summary>
    /// Describes one vertex value as a base type plus an element count, for example Float with
    /// ArraySize 3 for a three-component position.
    /// </summary>
    internal struct VertexValueDescriptor
    {
        public VertexAttributeTypes ValueType;
        public int ArraySize;
    }

    /// <summary>
    /// Sizes are in bytes. The handles are native pointers that this struct does not own, so
    /// copying it never frees anything.
    /// </summary>
    public struct MeshStatistics
    {
        public uint VertexSizeInBytes;
        public uint VertexStride;
        public IntPtr VertexHandle;
        public uint IndexSizeInBytes;
        public IntPtr IndexHandle;
    }

    internal static class Native
    {
        /// <summary>
        /// Every native import that uses this name binds to the same library, so renaming it moves
        /// them all together.
        /// </summary>
        public const string DllName = "nativeengine";
    }

    /// <summary>
    /// Vertex buffer attribute types, specifying the various basic data types
    /// </summary>
    public enum VertexAttributeTypes
    {
        /// <summary>
        /// 8 bit signed integers, normalized float between [-1,1] in shader
        /// </summary>
        Byte,
        /// <summary>
        /// 8 bit unsigned integers, normalized float between [0,1] in shader
        /// </summary>
        UByte,
        /// <summary>
        /// 16 bit signed integers
        /// </summary>
        Short,
        /// <summary>
        /// 16 bit unsigned integers
        /// </summary>
        UShort,
        /// <summary>
        /// 32 bit signed integers
        /// </summary>
        Int,
        /// <summary>
        /// 32 bit unsigned integers
        /// </summary>
        UInt,
        /// <summary>
        /// 32 bit floats
        /// </summary>
        Float,
        /// <summary>
        /// Count equals the number of real types (seven) only while it stays directly after the
        /// last one; add new types above it. Unknown is pinned to 255 so it keeps its value when
        /// Count changes.
        /// </summary>
        Count,
        Unknown = 255
    }

    /// <summary>
    /// Ordinal values are implicit, so new types should be appended at the end so that existing
    /// values keep their numbers.
    /// </summary>
    public enum PrimitiveType
    {
        PointList,
        TriangleList,
        LineList,
        LineStripList,
        IndexedTriangleList,
        IndexedLineList,
        IndexedLineStripList,
        TriangleStrip
    }
    
    /// <summary>
    /// Descriptor used for technique attributes
    /// </summary>
    public struct TechniqueAttributeDescriptor
    {
        /// <summary>
        /// Attribute count
        /// </summary>
        public uint Count;
        /// <summary>
        /// Attribute name
        /// </summary>
        public string[] Name;
        /// <summary>
        /// Attribute type (fixed or shader)
        /// </summary>
        public uint[] Type;
        /// <summary>
        /// Attribute value type
        /// </summary>
        public uint[] ValueType;
        /// <summary>
        /// Array size
        /// </summary>
        public uint[] ArraySize;
        /// <summary>
        /// Attribute value type size (in bytes)
        /// </summary>
        public uint[] ValueTypeSize;
        /// <summary>
        /// Attribute index (- for fixed)
        /// </summary>
        public uint[] Index;
    }

	/// <summary>
	/// Position and TerrainUV are meaningful only when Collided is true.
	/// </summary>
	public struct TerrainCollisionResult
	{
		public bool Collided;
		public Vector3 Position;
		public Vector2 TerrainUV;
	}
}
