/*
 * Shows progressive-reward progress for a speed control event as a count and a gauge, with
 * controls bound from the referenced UI template. Both SetContent overloads store the event
 * progression and set the title. The two-argument form also sets XP, whose setter rebuilds the
 * text and gauge against the stored progression's XP target.
 */
using Game.Data.Economy;
using Game.Data.MiniGameEvents.Common;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;


namespace UserInterface.Menus.EventMenu
{
  /// <summary>
  /// Class that represents the player rewards in a Speed Control Game Event.
  /// ui -> Menus/UITemplates/tle/speed_control/speed_control_menu_rewards.ui
  /// uic -> UserInterface/Menus/EventMenu/SpeedControlRewards.cs
  /// </summary>
  [UIAsset("Menus/UITemplates/tle/speed_control/speed_control_menu_rewards.ui")]
	[UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\EventMenu\\SpeedControlRewards.cs", "", 10)]
	public class SpeedControlRewards : ContainerControl
	{
    private EventProgression _data;
    private NineSliceSprite bg;
    private TextBase progression;
    private TextBase title;
    private ImageSprite btn;
    private ImageSprite icon_reward;
    private ImageSprite trophy_ico;
    private NineSliceSprite gauge_bg;
    private NineSliceSprite gauge;
    private ImageSprite handle;
    private int _xp = 0;

    public int XP
    {
      get
      {
        return _xp;
      }
      set
      {
        _xp = value;
        // Produces text such as "30/120" for 30 earned against a target of 120, and needs _data to
        // be set already.
        progression.Text = _xp.ToString() + "/" + _data.XP.ToString();

        // Gives the fraction of the target; for example, 30/120 = 0.25 makes the gauge a quarter
        // of the background width.
        float per = (float)_xp / (float)_data.XP;        

        if (per != 0)
        {
          gauge.Width = gauge_bg.Width * per;
          // Aligns the handle's right edge with the end of the filled gauge.
          handle.X = gauge.X + gauge.Width - handle.Width;
          gauge.Visible = handle.Visible = true;
        }
        else
        {
          // At zero progress, both the gauge and the handle are hidden.
          gauge.Visible = handle.Visible = false;
        }
      }
    }

    public SpeedControlRewards()
		{
		}

		public void SetContent(EventProgression data)
		{
      _data = data;

      title.Text = "PROGRESSIVE REWARDS";
		}

    public void SetContent(EventProgression data, int xp)
    {
      _data = data;

      // XP is assigned after _data so that the setter reads the new target.
      XP = xp;

      title.Text = "PROGRESSIVE REWARDS";
    }

    private void InitializeEvents()
		{
		}
	}
}
