/*
 * Wraps the template named in the UIAsset attribute and exposes its background, instruction text,
 * building-name text and cost box through read-only properties. The backing fields are assigned
 * only through SetFastValue. ico and tf_value search the cost box by child name on every read, and
 * they return null when the child is missing or is of another type.
 */
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;

namespace UserInterface.Menus.Buildings
{
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Buildings\\EditButtonBox.cs", "", 12)]
	[UIAsset("Menus/UITemplates/edit_mode/edit_mode_bottom.ui")]
	public partial class EditButtonBox : ContainerControl
	{
		private Ixtarex.Engine.UI.Sprites.NineSliceSprite bg;

		private UserInterface.Controls.TextBase instruction;

		private UserInterface.Controls.TextBase buildingname;

		private ContainerControl edite_mode_bottom_cost;

		private void InitializeEvents()
		{
		}

		public Ixtarex.Engine.UI.Sprites.NineSliceSprite Bg => bg;

		public UserInterface.Controls.TextBase Instruction => instruction;

		public UserInterface.Controls.TextBase BuildingName => buildingname;

		public ContainerControl CostBox => edite_mode_bottom_cost;

		public Ixtarex.Engine.UI.Sprites.ImageSprite ico => edite_mode_bottom_cost.GetChildByName("ico") as Ixtarex.Engine.UI.Sprites.ImageSprite;

		public UserInterface.Controls.TextBase tf_value => edite_mode_bottom_cost.GetChildByName("tf_value") as UserInterface.Controls.TextBase;

		public EditButtonBox()
		{
		}

		/// <summary>
		/// Has an empty body; BuildingProgress calls it right after adding the box to its parent.
		/// </summary>
		public void Init()
		{
		}
	}
}
