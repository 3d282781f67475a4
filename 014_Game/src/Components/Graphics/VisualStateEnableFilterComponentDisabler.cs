/*
 * Disables a GameObject while the owner's filters share a bit with HiddenWhen, and otherwise
 * re-enables it unless DoesNotActivate is set.
 */
using Ixtarex.Engine;

namespace Game.Components.Graphics
{
    [Component("VisualFilters/", false)]
    [KeepInHeadlessMode(false)]
    public class VisualStateEnableFilterComponentDisabler : VisualStateEnableFilterBase
    {
        public VisualStateOwnerComponent.VisualFilter HiddenWhen { get; set; }
        public bool DoesNotActivate { get; set; } = false;

        protected override void OnVisualFilterChanged(VisualStateOwnerComponent.VisualFilter prev, VisualStateOwnerComponent.VisualFilter current)
        {
            bool disableOnFilterSet = (current & HiddenWhen) != 0;

            // With DoesNotActivate set, the object is never re-enabled here. Once a HiddenWhen bit
            // appears, it stays disabled even after that bit clears.
            if (DoesNotActivate)
            {
                if (disableOnFilterSet)
                {
                    GameObject.Enabled = false;
                    UpdateRenderableRecursive();
                }
            }
            else
            {
                GameObject.Enabled = !disableOnFilterSet;
                UpdateRenderableRecursive();
            }
        }
    }//!class
}//!
