/*
 * Container control for the edit-mode title, built from a UI template asset that supplies a
 * nine-slice background and a text field exposed as public fields.
 */
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.Buildings
{
	using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

	[UIAsset("Menus/UITemplates/edit_mode/edit_mode_title.ui"), UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Buildings\\EditMenuTitle.cs", "", 9)]
	public class EditMenuTitle : Ixtarex.Engine.UI.Controls.ContainerControl
	{
		public NineSliceSprite edit_mode_title_bg;
		public TextBase edit_mode_text;
		private void InitializeEvents()
		{
		}
	}
}
