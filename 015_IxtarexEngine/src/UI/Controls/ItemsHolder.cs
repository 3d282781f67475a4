/*
 * Defines an empty container type, with only a constructor, that ListView creates as the parent of
 * its item display objects.
 */
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Data.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Utils;
using Ixtarex.Templates;
using Ixtarex.Engine.UI.Layout;

namespace Ixtarex.Engine.UI.Controls
{
	public class ItemsHolder : ContainerControl
	{
		public ItemsHolder()
		{
		}
	}
}
