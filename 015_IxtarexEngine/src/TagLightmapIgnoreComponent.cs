/*
 * A lightmap tag with no settings of its own, whose constructor sets the inherited Ignore flag to
 * true.
 */
namespace Ixtarex.Engine
{
    using global::System;

    [KeepInHeadlessMode(false)]
    [Component("Graphics/Lightmap/Tag Lightmap Ignore", false)]
    [EditorOnly]
    public class TagLightmapIgnoreComponent : BaseTagLightmapComponent
    {
        public TagLightmapIgnoreComponent()
        {
            Ignore = true;
        }
    }
}
