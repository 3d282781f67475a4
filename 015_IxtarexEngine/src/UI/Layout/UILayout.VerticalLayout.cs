/*
 * Stacks the container's children from top to bottom. Each child is aligned horizontally to the
 * reference bounds only when HAnchor is set. The children are then distributed vertically with
 * VSpacing, anchored to Top when no vertical anchor is chosen.
 */
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;

namespace Ixtarex.Engine.UI.Layout
{
	public class VerticalLayout : UILayout
    {
		public VerticalLayout() : base() { }

		public override void UpdateLayout()
		{
            base.UpdateLayout();
			if (Container == null)
			{
				return;
			}

            IEnumerable<DisplayObject> children = GetObjectsToAlign();
            Rectangle referenceBounds = GetReferenceBounds(Container);

            if (HAnchor != HorizontalAnchor.None)
			{
				foreach (var obj in children)
				{
					Align(obj, referenceBounds, VerticalAnchor.None, HAnchor);
				}
			}

			VerticalAnchor vAnchor = this.vAnchor != VerticalAnchor.None ? this.vAnchor : VerticalAnchor.Top;

			Distribute(children, referenceBounds, true, false, vAnchor, HorizontalAnchor.None);
		}
    }
}
