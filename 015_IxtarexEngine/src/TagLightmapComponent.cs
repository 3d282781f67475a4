/*
 * Editor-only lightmap tag that holds the bake settings for the meshes it claims through the base
 * class's MeshComponents. The settings are grouped into direct lighting, ambient occlusion and
 * final gather categories, and the constructor fills in their starting values.
 */
namespace Ixtarex.Engine
{
    using global::System.ComponentModel;
    using global::System.IO;
    using global::System.Xml.Serialization;
    using Util;

    [Component("Graphics/Lightmap/Tag Lightmap", false)]
    [EditorOnly]
    [KeepInHeadlessMode(false)]
    public class TagLightmapComponent : BaseTagLightmapComponent
    {
        /// <summary>
        /// Uncategorised settings: lightmap count, size, input-only flag and push-off distance.
        /// </summary>
        public int LightmapCount { get; set; }
        public int Size { get; set; }
        public bool InputOnly { get; set; }
        public float PushOff { get; set; }
        // Direct
        [Category("Direct")]
        public int MaxAntialiasingSamples { get; set; }
        [Category("Direct")]
        public int MaxLightSamples { get; set; }
        [Category("Direct")]
        public int PostProcessingFilterSize { get; set; }
        [Category("Direct")]
        public float BackFaceTolerance { get; set; }
        // Ambient Occlusion
        [Category("Ambient Occlusion")]
        public float AODistance { get; set; }
        [Category("Ambient Occlusion")]
        public int AOQuality { get; set; }
        [Category("Ambient Occlusion")]
        public float AOCullingThreshold { get; set; }
        // Final Gather
        [Category("Final Gather")]
        public int FinalGatherQuality { get; set; }
        [Category("Final Gather")]
        public bool FinalGatherPostFiltering { get; set; }

        /// <summary>
        /// Gives every setting its starting value; the inherited Ignore flag is left false, which
        /// distinguishes this tag from TagLightmapIgnoreComponent.
        /// </summary>
        public TagLightmapComponent()
        {
            LightmapCount = 1;
            // Default size of 2048 with a push-off of 0.001.
            Size = 2048;
            InputOnly = false;
            PushOff = 0.001f;

            // Direct lighting starts at 16 antialiasing samples, 64 light samples, a filter size
            // of 2 and zero back-face tolerance.
            MaxAntialiasingSamples = 16;
            MaxLightSamples = 64;
            PostProcessingFilterSize = 2;
            BackFaceTolerance = 0.0f;

            // Ambient occlusion starts at distance 1.0 with quality 256, and final gather at
            // quality 1024 with post-filtering on.
            AODistance = 1.0f;
            AOQuality = 256;
            AOCullingThreshold = 0.0f;

            FinalGatherQuality = 1024;
            FinalGatherPostFiltering = true;

            // Inherited
            Ignore = false;
        }
    }
}
