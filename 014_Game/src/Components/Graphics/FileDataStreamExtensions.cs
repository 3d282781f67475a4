/*
 * Binary read and write helpers for the baked batching files, added to BinaryWriter and
 * BinaryReader as extension methods. The format carries no tags or lengths beyond array counts, so
 * each Write must be matched by a Read that consumes exactly the same bytes in the same order.
 * Arrays are an Int32 count followed by their elements, and unmanaged struct arrays are copied as
 * raw memory. A material parameter is its name, its type string, then a value whose layout the
 * type string selects. Changing one side alone shifts every later value in the stream.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Ixtarex.Engine;
using Game.Components.Graphics._2D;

namespace Game.Utils
{
    /// <summary>
    /// The arrays and material parameters the baked batching files hold. An array is its length
    /// followed by its elements; a vertex array holds the vertices' raw bytes.
    /// </summary>
    public static class FileDataStreamExtensions
    {
        public static void Write(this BinaryWriter writer, ushort[] values)
        {
            // The count is written as a 4-byte Int32, so three indices take 4 + 3 × 2 = 10 bytes.
            writer.Write(values.Length);
            foreach (var value in values)
                writer.Write(value);
        }

        public static ushort[] ReadIndexArray(this BinaryReader reader)
        {
            // The count read here must come from Write(ushort[]); a truncated stream makes
            // ReadUInt16 throw EndOfStreamException.
            var values = new ushort[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                values[i] = reader.ReadUInt16();
            return values;
        }

        public static void Write(this BinaryWriter writer, int[] values)
        {
            writer.Write(values.Length);
            foreach (var value in values)
                writer.Write(value);
        }

        public static int[] ReadIntArray(this BinaryReader reader)
        {
            var values = new int[reader.ReadInt32()];
            for (int i = 0; i < values.Length; i++)
                values[i] = reader.ReadInt32();
            return values;
        }

        public static void Write(this BinaryWriter writer, Vertex[] vertices)
        {
            writer.Write(vertices.Length);
            // The count is of vertices, not bytes, followed by the vertices' in-memory bytes. The
            // file therefore depends on Vertex's exact field layout: two 32-byte vertices take 4 +
            // 64 bytes.
            writer.Write(MemoryMarshal.AsBytes(vertices.AsSpan()));
        }

        public static Vertex[] ReadVertexArray(this BinaryReader reader)
        {
            // Reads back exactly what Write(Vertex[]) produced: a vertex count, then count ×
            // sizeof(Vertex) raw bytes.
            return ReadStructArray<Vertex>(reader);
        }

        /// <summary>
        /// Reads vertices stored in an older layout TStored and converts them to TVertex: the
        /// fields of the same name and type are copied, the others keep their default.
        /// </summary>
        public static TVertex[] ReadVertexArray<TVertex, TStored>(this BinaryReader reader)
            where TVertex : unmanaged
            where TStored : unmanaged
        {
            // Elements are read with TStored's size, which must be the size the file was written
            // with.
            var stored = ReadStructArray<TStored>(reader);
            // Only public instance fields are matched; properties and private fields of TVertex
            // are never filled.
            var fields = typeof(TVertex).GetFields(BindingFlags.Instance | BindingFlags.Public);
            var vertices = new TVertex[stored.Length];
            for (int i = 0; i < stored.Length; i++)
            {
                // The vertex is boxed so that FieldInfo.SetValue changes this one object. Calling
                // SetValue on an unboxed struct would change a temporary copy and lose the value.
                object vertex = default(TVertex);
                foreach (var field in fields)
                {
                    // A field is copied only when both its name and its exact type match. For
                    // example, if TVertex adds a Normal field that TStored lacks, or retypes
                    // Color, that field stays zero.
                    var source = typeof(TStored).GetField(field.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (source != null && source.FieldType == field.FieldType)
                        field.SetValue(vertex, source.GetValue(stored[i]));
                }
                // Unboxing copies the filled fields into the result array.
                vertices[i] = (TVertex)vertex;
            }
            return vertices;
        }

        private static T[] ReadStructArray<T>(BinaryReader reader) where T : unmanaged
        {
            // The array is sized from the stored count, and its own memory becomes the read
            // target, so no intermediate buffer is needed.
            var values = new T[reader.ReadInt32()];
            var bytes = MemoryMarshal.AsBytes(values.AsSpan());
            // A short read is treated as a truncated file, so a partly filled array is never
            // returned.
            if (reader.Read(bytes) != bytes.Length)
                throw new EndOfStreamException();
            return values;
        }

        /// <summary>
        /// A parameter is its name and type, then the value its type names; a missing texture is
        /// written "[NULL]".
        /// </summary>
        public static void Write(this BinaryWriter writer, FileData.ParameterFileData parameter)
        {
            // BinaryWriter writes each string with a length prefix, so ReadString reads it back
            // without a separator.
            writer.Write(parameter.NAME);
            writer.Write(parameter.TYPE);
            // A type not listed here writes nothing after the type string. ReadParameter also
            // reads nothing more for it, so the stream stays in step.
            switch (parameter.TYPE)
            {
                case "Integer":
                    writer.Write(parameter.PARAM_int);
                    break;
                case "Float":
                    writer.Write(parameter.PARAM_float);
                    break;
                case "Vector2":
                    WriteFloats(writer, parameter.PARAM_Vector2.X, parameter.PARAM_Vector2.Y);
                    break;
                case "Vector3":
                    WriteFloats(writer, parameter.PARAM_Vector3.X, parameter.PARAM_Vector3.Y, parameter.PARAM_Vector3.Z);
                    break;
                case "Vector4":
                    WriteFloats(writer, parameter.PARAM_Vector4.X, parameter.PARAM_Vector4.Y, parameter.PARAM_Vector4.Z, parameter.PARAM_Vector4.W);
                    break;
                case "Color":
                    // Four floats in R, G, B, A order, 16 bytes.
                    WriteFloats(writer, parameter.PARAM_Color.R, parameter.PARAM_Color.G, parameter.PARAM_Color.B, parameter.PARAM_Color.A);
                    break;
                case "Color32":
                    // ReadParameter reads these back as one byte each, in the same R, G, B, A
                    // order.
                    writer.Write(parameter.PARAM_Color32.R);
                    writer.Write(parameter.PARAM_Color32.G);
                    writer.Write(parameter.PARAM_Color32.B);
                    writer.Write(parameter.PARAM_Color32.A);
                    break;
                case "Matrix4":
                    // Row by row: [0,0], [0,1], … [3,3], 16 floats (64 bytes). The reader passes
                    // them to the Matrix4 constructor in that same order.
                    for (int row = 0; row < 4; row++)
                        for (int col = 0; col < 4; col++)
                            writer.Write(parameter.PARAM_Matrix4[row, col]);
                    break;
                case "Texture2D":
                    // A null texture is stored as "[NULL]", and the reader returns that text, not
                    // null.
                    writer.Write(parameter.PARAM_Texture2D ?? "[NULL]");
                    break;
            }
        }

        public static FileData.ParameterFileData ReadParameter(this BinaryReader reader)
        {
            var parameter = new FileData.ParameterFileData();
            parameter.NAME = reader.ReadString();
            parameter.TYPE = reader.ReadString();
            // For an unknown type, every PARAM_ field keeps its default and no further bytes are
            // consumed.
            switch (parameter.TYPE)
            {
                case "Integer":
                    parameter.PARAM_int = reader.ReadInt32();
                    break;
                case "Float":
                    parameter.PARAM_float = reader.ReadSingle();
                    break;
                case "Vector2":
                    // C# evaluates arguments left to right, so the first float read becomes X and
                    // the second Y, matching the write order.
                    parameter.PARAM_Vector2 = new Vector2(reader.ReadSingle(), reader.ReadSingle());
                    break;
                case "Vector3":
                    parameter.PARAM_Vector3 = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    break;
                case "Vector4":
                    parameter.PARAM_Vector4 = new Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    break;
                case "Color":
                    parameter.PARAM_Color = new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    break;
                case "Color32":
                    parameter.PARAM_Color32 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
                    break;
                case "Matrix4":
                    parameter.PARAM_Matrix4 = new Matrix4(
                        reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                        reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                        reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(),
                        reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                    break;
                case "Texture2D":
                    parameter.PARAM_Texture2D = reader.ReadString();
                    break;
            }
            return parameter;
        }

        /// <summary>
        /// BinaryWriter writes each float as 4 little-endian bytes, so WriteFloats with three
        /// values writes 12 bytes.
        /// </summary>
        private static void WriteFloats(BinaryWriter writer, params float[] values)
        {
            foreach (var value in values)
                writer.Write(value);
        }
    }
}
