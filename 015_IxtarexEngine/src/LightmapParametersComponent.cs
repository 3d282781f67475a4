/*
 * Editor-only lightmap settings for precompute pixel size, chart packing scale and bake
 * transparency colour.
 */
namespace Ixtarex.Engine
{
    using global::System.ComponentModel;
    using Util;

    [KeepInHeadlessMode(false)]
    [Component("Graphics/Lightmap/Lightmap Parameters", true)]
    [EditorOnly]
    public class LightmapParametersComponent : Component
    {
        [Category("010.Precompute")]
        public float OutputPixelSize
        {
            get => outputPixelSize;
            // Clamped from below, so 0 or -2 becomes 0.0001 and the size stays positive.
            set => outputPixelSize = GameMath.Max(value, 0.0001f);
        }
        private float outputPixelSize = 1.0f;

        [Category("020.Packing")]
        public float ChartsScale { get; set; } = 1.0f;

        [Category("039.Bake")]
        public Color TransparencyColor { get; set; } = Color.White;
    }
}
