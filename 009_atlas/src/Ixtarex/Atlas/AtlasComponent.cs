/*
 * Registers an engine component named "Atlas" whose constructor, creation hook and per-frame
 * update do nothing.
 */
namespace Ixtarex.Atlas
{
    using Ixtarex.Engine;
    [Component("Atlas", true)]
    public class AtlasComponent : Component
    {
        public AtlasComponent()
        {
            
        }
        protected override void OnCreate()
        {
            
        }

        public override void OnUpdate()
        {
        }
    }
}
