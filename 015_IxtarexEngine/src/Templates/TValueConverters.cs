/*
 * Maps engine value types to template nodes and back. Vectors, colors and quaternions become
 * arrays of their components in a fixed order. Angles and times become single numbers rounded to
 * four decimals. A combined property field becomes its string value. Each class answers the same
 * converter questions: IsTypeSupported and CanConvertFromTemplate check the target type, and
 * CanConvertToTemplate checks the instance. The array-based converters accept only TArray nodes on
 * load, while the Angle, Time and property field converters accept any node and read one scalar
 * from it.
 */
using System;
using Newtonsoft.Json.Linq;
using Ixtarex.Templates;
using Ixtarex.Sequences;
using System.Reflection;

namespace Ixtarex.Engine.Templates
{
    internal class Vector3Converter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Vector3;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Vector3 vector = (Vector3)sourceInstance;
            TNode node = new TArray();
            // Writes X, Y, Z at indices 0, 1, 2, the same order ConvertFromTemplate reads back.
            node.Add(new TValue(vector.X));
            node.Add(new TValue(vector.Y));
            node.Add(new TValue(vector.Z));
            return node;
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Vector3).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // Requiring a TArray means a scalar or object node for a Vector3 target is refused by
            // this converter.
            return typeof(Vector3).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Reads indices 0 to 2 as floats; for example, [1, 2.5, -3] gives Vector3(1, 2.5, -3).
            return new Vector3(
                sourceNode.Node(TName.IndexName("0")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("2")).GetValue<float>());
        }
    }

    // Color32
    internal class Color32Converter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Color32;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Color32 color = (Color32)sourceInstance;
            TNode node = new TArray();
            // Writes R, G, B, A as four entries, in the same order ConvertFromTemplate reads them.
            node.Add(new TValue(color.R));
            node.Add(new TValue(color.G));
            node.Add(new TValue(color.B));
            node.Add(new TValue(color.A));
            return node;
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Color32).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Color32).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Each entry is read as a byte; for example, [255, 128, 0, 255] gives R 255, G 128, B
            // 0, A 255.
            return new Color32(
                sourceNode.Node(TName.IndexName("0")).GetValue<byte>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<byte>(),
                sourceNode.Node(TName.IndexName("2")).GetValue<byte>(),
                sourceNode.Node(TName.IndexName("3")).GetValue<byte>());
        }
    }

    // Color
    internal class ColorConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Color;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Color color = (Color)sourceInstance;
            TNode node = new TArray();
            // Same R, G, B, A array shape as Color32, so on load only the target type decides
            // which of the two converters applies.
            node.Add(new TValue(color.R));
            node.Add(new TValue(color.G));
            node.Add(new TValue(color.B));
            node.Add(new TValue(color.A));
            return node;
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Color).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Color).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Reads indices 0 to 3 as floats, in R, G, B, A order.
            return new Color(
                sourceNode.Node(TName.IndexName("0")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("2")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("3")).GetValue<float>());
        }
    }

    // Angle
    internal class AngleConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Angle;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            // Stored in degrees rounded to four decimals, so 45.123456 degrees is written as
            // 45.1235 and a round trip can lose precision.
            return new TValue((float)System.Math.Round(((Angle)sourceInstance).Degrees, 4));
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Angle).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // No node shape check is made; any node is accepted and read as one float.
            return typeof(Angle).IsAssignableFrom(targetType);
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Template values are always taken as degrees, whatever unit Angle uses inside.
            return Angle.FromDegrees(sourceNode.GetValue<float>());
        }
    }

    // Time
    internal class TimeConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Time;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            // Stored as seconds rounded to four decimals; for example, 1.23456 s is written as
            // 1.2346.
            return new TValue((float)System.Math.Round(((Time)sourceInstance).Seconds, 4));
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Time).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Time).IsAssignableFrom(targetType);
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // The node is read as a float number of seconds.
            return Time.FromSeconds(sourceNode.GetValue<float>());
        }
    }

    // Vector2
    internal class Vector2Converter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Vector2;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Vector2 vector = (Vector2)sourceInstance;
            TNode node = new TArray();
            // Writes X then Y at indices 0 and 1.
            node.Add(new TValue(vector.X));
            node.Add(new TValue(vector.Y));
            return node;
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Vector2).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Vector2).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Reads indices 0 and 1 as floats; [3, 4] gives Vector2(3, 4).
            return new Vector2(
                sourceNode.Node(TName.IndexName("0")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<float>());
        }
    }

    // Vector4
    internal class Vector4Converter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Vector4;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Vector4 vector = (Vector4)sourceInstance;
            TNode node = new TArray();
            // Writes X, Y, Z, W at indices 0 to 3.
            node.Add(new TValue(vector.X));
            node.Add(new TValue(vector.Y));
            node.Add(new TValue(vector.Z));
            node.Add(new TValue(vector.W));
            return node;
        }
		
		public bool IsTypeSupported(Type targetType)
		{
            return typeof(Vector4).IsAssignableFrom(targetType);
		}

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Vector4).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // Reads indices 0 to 3 as floats, in X, Y, Z, W order.
            return new Vector4(
                sourceNode.Node(TName.IndexName("0")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("2")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("3")).GetValue<float>());
        }
    }

    // Quaternion
    internal class QuaternionConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Quaternion;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            Quaternion q = (Quaternion)sourceInstance;
            TNode node = new TArray();
            // Writes X, Y, Z, W at indices 0 to 3, the same order FromBaseValues receives on load.
            node.Add(new TValue(q.X));
            node.Add(new TValue(q.Y));
            node.Add(new TValue(q.Z));
            node.Add(new TValue(q.W));
            return node;
        }
		
        public bool IsTypeSupported(Type targetType)
        {
            return typeof(Quaternion).IsAssignableFrom(targetType);
        }

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Quaternion).IsAssignableFrom(targetType) &&
                   sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // The four stored values are passed to FromBaseValues in X, Y, Z, W order, without a
            // constructor call.
            return Quaternion.FromBaseValues(
                sourceNode.Node(TName.IndexName("0")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("1")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("2")).GetValue<float>(),
                sourceNode.Node(TName.IndexName("3")).GetValue<float>());
        }
    }

    // PropertyBlock
    internal class PropertyBlockConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is CombinedPropertyField;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            // Written as a single value, taken from the field viewed as a CustomField.
            return new TValue(((CustomField)(CombinedPropertyField)sourceInstance).Value);
        }
		
        public bool IsTypeSupported(Type targetType)
        {
            return typeof(CombinedPropertyField).IsAssignableFrom(targetType);
        }

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // Like the Angle and Time converters, this accepts any node shape for a matching
            // target type.
            return typeof(CombinedPropertyField).IsAssignableFrom(targetType);
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            // The node is read as a string and passed to the field's constructor.
            return new CombinedPropertyField(sourceNode.GetValue<string>());
        }
    }

}
