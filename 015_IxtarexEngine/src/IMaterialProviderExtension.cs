/*
 * Extension methods that apply one render-state setting or one named shader parameter to every
 * material in a sequence, using the ForEach helper to visit each element in enumeration order.
 */
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    public static class IMaterialProviderExtension
    {
        /// <summary>
        /// Each setter captures value in a lambda, so all materials receive the same value; passing
        /// an empty sequence changes nothing.
        /// </summary>
        public static void SetBlendMode(this IEnumerable<Material> materials, BlendMode value)
        {
            materials.ForEach(m => m.BlendMode = value);
        }

        public static void SetCullMode(this IEnumerable<Material> materials, CullMode value)
        {
            materials.ForEach(m => m.CullMode = value);
        }

        public static void SetDepthTestEnabled(this IEnumerable<Material> materials, bool value)
        {
            materials.ForEach(m => m.DepthTestEnabled = value);
        }

        public static void SetDepthWriteEnabled(this IEnumerable<Material> materials, bool value)
        {
            materials.ForEach(m => m.DepthWriteEnabled = value);
        }

        public static void SetDepthFunction(this IEnumerable<Material> materials, CompareFunction value)
        {
            materials.ForEach(m => m.DepthFunction = value);
        }

        public static void SetPolygonMode(this IEnumerable<Material> materials, PolygonMode value)
        {
            materials.ForEach(m => m.PolygonMode = value);
        }

        /// <summary>
        /// Each material resolves the parameter by name on its own, so the lookup runs once per
        /// material rather than once per call.
        /// </summary>
        public static void SetParameter(this IEnumerable<Material> materials, string name, float value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));

        }

        /// <summary>
        /// The overloads differ only in the value type; C# picks the SetValue overload from the
        /// static type of value at compile time, so a Vector2 argument reaches the Vector2 form.
        /// </summary>
        public static void SetParameter(this IEnumerable<Material> materials, string name, Vector2 value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));
        }

        public static void SetParameter(this IEnumerable<Material> materials, string name, Vector3 value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));
        }

        public static void SetParameter(this IEnumerable<Material> materials, string name, Color value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));
        }

        public static void SetParameter(this IEnumerable<Material> materials, string name, Color32 value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));
        }

        public static void SetParameter(this IEnumerable<Material> materials, string name, Texture value)
        {
            materials.ForEach(m => m.GetParameter(name).SetValue(value));
        }
    }
}
