using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// The layout of a vertex struct as the renderer takes it: one field per field marked with a
    /// VertexAttribute, in declaration order. A field is a number or a struct of numbers of one
    /// type (Vector3, Color32...); its type is given as the TypeCode of that number type.
    /// </summary>
    public class VertexDescriptor
    {
        static readonly ConcurrentDictionary<Type, VertexDescriptor> descriptors = new ConcurrentDictionary<Type, VertexDescriptor>();

        /// <summary>
        /// The descriptor of the struct type, made once per type. Throws ArgumentException when a
        /// marked field mixes number types.
        /// </summary>
        public static VertexDescriptor FromType(Type vertexType)
        {
            return descriptors.GetOrAdd(vertexType, type => new VertexDescriptor(type));
        }

        public GlitchVertexDescriptor GlitchDescriptor { get; }

        unsafe VertexDescriptor(Type vertexType)
        {
            var descriptor = new GlitchVertexDescriptor();
            descriptor.VertexSize = (uint)Marshal.SizeOf(vertexType);
            for (int i = 0; i < 32; i++)
                descriptor.FieldAttributesReverseMap[i] = uint.MaxValue;

            var fields = vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).OrderBy(f => f.MetadataToken);
            foreach (var field in fields)
            {
                var attribute = field.GetCustomAttribute<VertexAttribute>();
                if (attribute == null)
                    continue;
                uint index = descriptor.FieldCount++;
                var value = attribute.Attribute;
                descriptor.Attributes |= 1u << (int)value;
                if (value >= VertexAttributes.Texture0 && value <= VertexAttributes.Texture15)
                    descriptor.TextureCount++;
                descriptor.FieldAttributes[index] = (uint)value;
                descriptor.FieldAttributesReverseMap[(int)value] = index;
                descriptor.FieldOffsets[index] = (uint)Marshal.OffsetOf(vertexType, field.Name);

                var elementType = field.FieldType;
                uint count = 1;
                if (!elementType.IsPrimitive)
                {
                    var parts = elementType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (parts.Length == 0 || parts.Any(p => p.FieldType != parts[0].FieldType || !p.FieldType.IsPrimitive))
                        throw new ArgumentException("Vertex field " + field.Name + " is not made of numbers of one type.");
                    elementType = parts[0].FieldType;
                    count = (uint)parts.Length;
                }
                descriptor.FieldTypes[index] = (uint)Type.GetTypeCode(elementType);
                descriptor.FieldArraySizes[index] = count;
                descriptor.FieldTypesSizes[index] = (uint)Marshal.SizeOf(elementType);
            }
            descriptor.AllAttributes = descriptor.Attributes;
            GlitchDescriptor = descriptor;
        }
    }
}
