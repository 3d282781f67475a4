/*
 * Places the container's objects side by side in its reference bounds: any vertical anchor aligns
 * each object on its own, then Distribute sets X positions with automatic gaps.
 */
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
    public class HorizontalLayout : UILayout
    {
        public HorizontalLayout() : base() { }

        public override void UpdateLayout()
        {
            base.UpdateLayout();

            if (Container == null)
                return;

            var interactiveObjects = GetObjectsToAlign();
            Rectangle referenceBounds = GetReferenceBounds(Container);

            if (VAnchor != VerticalAnchor.None)
            {
                foreach (var interObj in interactiveObjects)
                {
                    Align(interObj, referenceBounds, VAnchor, HorizontalAnchor.None);
                }
            }


            // Distribute ignores the horizontal axis when given None, so Left keeps the row laid
            // out.
            HorizontalAnchor hAnchor = HAnchor == HorizontalAnchor.None ? HorizontalAnchor.Left : HAnchor;

            interactiveObjects.Distribute(referenceBounds, autoVSpacing: false, autoHSpacing: true, vertical: VerticalAnchor.None, horizontal: hAnchor);
        }
    }
}
