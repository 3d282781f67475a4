/*
 * Shows the player's rank in a speed control event, using controls bound from the UI template
 * named in the attribute. The sprite and text fields are not assigned in this code. SetContent
 * writes the given text into rank_number, so that control must already exist when SetContent is
 * called.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;


namespace UserInterface.Menus.EventMenu
{
  /// <summary>
  /// Class that represents the player rank in a Speed Control Game Event.
  /// ui -> Menus/UITemplates/tle/speed_control/speed_control_menu_competition.ui
  /// uic -> UserInterface/Menus/EventMenu/SpeedControlCompetition.cs
  /// </summary>
  [UIAsset("Menus/UITemplates/tle/speed_control/speed_control_menu_competition.ui")]
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\EventMenu\\SpeedControlCompetition.cs", "", 9)]
	public class SpeedControlCompetition : ContainerControl
	{
    private NineSliceSprite bg;
    private TextBase position;
    private TextBase title;
    private ImageSprite btn;
    private TextBase rank_number;

    public SpeedControlCompetition()
		{
		}

		public void SetContent(string text)
		{
			rank_number.Text = text;
		}

		private void InitializeEvents()
		{
		}
  }
}
