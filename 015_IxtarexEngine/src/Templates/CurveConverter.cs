using System;
using Ixtarex.Templates;

namespace Ixtarex.Engine.Templates
{
    /// <summary>
    /// A curve is written as the array of its keys, each key the array of its point [x, y]; reading
    /// adds the keys in order with the curve's default interpolation.
    /// </summary>
    internal class CurveConverter : ITemplateConverter
    {
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Curve;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            TNode node = new TArray();
            foreach (CurveKey key in (Curve)sourceInstance)
            {
                TNode point = new TArray();
                point.Add(new TValue(key.Value.X));
                point.Add(new TValue(key.Value.Y));
                node.Add(point);
            }
            return node;
        }

        public bool IsTypeSupported(Type targetType)
        {
            return typeof(Curve).IsAssignableFrom(targetType);
        }

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            return typeof(Curve).IsAssignableFrom(targetType) && sourceNode is TArray;
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            var curve = new Curve();
            foreach (TNode point in sourceNode.Nodes())
            {
                curve.Add(new Vector2(point.Node(TName.IndexName("0")).GetValue<float>(), point.Node(TName.IndexName("1")).GetValue<float>()));
            }
            return curve;
        }
    }
}
