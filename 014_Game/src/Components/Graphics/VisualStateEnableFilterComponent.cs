/*
 * Enables a GameObject only while the owner's filters share a bit with ActiveWhen.
 * VisualStateEnableFilterComponent behaves the same under another name.
 */
using Ixtarex.Engine;

namespace Game.Components.Graphics
{
    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualStateEnableFilterComponentEnabler : VisualStateEnableFilterBase
    {
        public VisualStateOwnerComponent.VisualFilter ActiveWhen { get; set; }

        protected override void OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter prev, VisualStateOwnerComponent.VisualFilter current)
        {
            // For example, with ActiveWhen set to EditMode|MenuHighlight and current set to
            // MenuHighlight, the object is enabled. With ActiveWhen left at None, the object is
            // always disabled.
            GameObject.Enabled = (current & ActiveWhen) != 0;
            UpdateRenderableRecursive();
        }
    }//!class
}//!

namespace Game.Components.Graphics
{
    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualStateEnableFilterComponent : VisualStateEnableFilterComponentEnabler
    {

    }//!class
}//!
