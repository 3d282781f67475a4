/*
 * Marks vertex struct fields with the vertex attribute they hold. The base attribute rejects
 * Unknown. Each indexed subclass maps its index to Texture0, Color0, Tangent0 or Binormal0 plus
 * that index, and then range-checks the index. All subclasses are restricted to fields, at most
 * one per field.
 */
using System;

namespace Ixtarex.Engine
{
    public class VertexAttribute : Attribute
    {
        public VertexAttribute(VertexAttributes attribute)
        {
            // Unknown cannot be used as a vertex attribute, and constructing with it throws.
            if (attribute == VertexAttributes.Unknown)
            {
                throw new Exception("Invalid attribute in vertex definition.");
            }

            Attribute = attribute;
        }

        public VertexAttributes Attribute { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexPositionAttribute : VertexAttribute
    {
        public VertexPositionAttribute() : base(VertexAttributes.Position) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexTextureAttribute : VertexAttribute
    {
        /// <summary>
        /// The index is added to Texture0's numeric value before the base constructor runs, so the
        /// base check sees the offset value first.
        /// </summary>
        public VertexTextureAttribute(int index) : base((VertexAttributes)((int)VertexAttributes.Texture0 + index))
        {
            // The check is on the resulting enum value, so any index whose offset lands past
            // Texture15 throws.
            if (Attribute > VertexAttributes.Texture15)
            {
                throw new Exception("Invalid texture coordinate index in vertex definition.");
            }
            Index = index;
        }
        public int Index { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexColorAttribute : VertexAttribute
    {
        public VertexColorAttribute(int index = 0) : base((VertexAttributes)((int)VertexAttributes.Color0 + index))
        {
            // Only indices 0 and 1 are accepted. Index 2 maps to Color0+2 and then throws here.
            if (index > 1)
            {
                throw new Exception("Invalid color index in vertex definition..");
            }
            Index = index;
        }
        public int Index { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexNormalAttribute : VertexAttribute
    {
        public VertexNormalAttribute() : base(VertexAttributes.Normal) { }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexTangentAttribute : VertexAttribute
    {
        public VertexTangentAttribute(int index = 0) : base((VertexAttributes)((int)VertexAttributes.Tangent0 + index))
        {
            // Tangent and binormal accept indices 0 to 3, and index 4 throws.
            if (index > 3)
            {
                throw new Exception("Invalid tangent index in vertex definition.");
            }
            Index = index;
        }
        public int Index { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class VertexBinormalAttribute : VertexAttribute
    {
        public VertexBinormalAttribute(int index = 0) : base((VertexAttributes)((int)VertexAttributes.Binormal0 + index))
        {
            if (index > 3)
            {
                throw new Exception("Invalid binormal index in vertex definition.");
            }
            Index = index;
        }
        public int Index { get; private set; }
    }
}
