/*
 * Shows a full-screen race-start prompt: ElementsSetup lays a near-invisible tap catcher over the
 * whole viewport and a centred caption near the bottom edge, and Show swaps the caption for a
 * string matching the racing mode. Tapping anywhere hides the popup. Show writes to the caption
 * created in ElementsSetup, so setup must have run first. Show also expects its payload to be a
 * RaceStartPopupArgs carrying rules.
 */
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Utils;
using Ixtarex.Aspects;
using Game.Components.Gameplay.MiniGames.racing;

namespace UserInterface.Popups {

    public class PopupRaceStart : PopupBase , IFastAccess
    {
        /// <summary>
        /// Viewport-sized rectangle whose only job is to turn a tap anywhere into a Hide call.
        /// </summary>
        private RectangleSprite _blocker;
        private TextBase _tapToContinue;

        private RaceStartPopupArgs _data;

        public PopupRaceStart()
        {
		}
		   
		protected override void ElementsSetup()
		{
			base.ElementsSetup();

            _blocker = new RectangleSprite(LocalViewport, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
            // Practically invisible; the rectangle catches taps across the screen rather than
            // dimming it.
            _blocker.Alpha = 0.000001f;
            _blocker.TouchTap += OnClose;
            AddChild(_blocker);

            _tapToContinue = new TextBase();
            _tapToContinue.Name = "_tapToContinue";
            _tapToContinue.FontSize = 65;
            // Spanning the full viewport width makes the CENTER alignment centre the caption on
            // screen.
            _tapToContinue.Width = LocalViewport.Width;
            _tapToContinue.FontName = "Raleway_SemiBoldItalic";
            _tapToContinue.TextColor = 0x89E3F3;
            _tapToContinue.Filters = TextColors.LightBlueShadow;
            _tapToContinue.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _tapToContinue.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.BOTTOM;
            // Lets taps over the caption fall through to the blocker beneath, so they also close
            // the popup.
            _tapToContinue.MouseEnabled = false;
            AddChild(_tapToContinue);

            // Text is set before Y is computed because Y depends on the resulting Height.
            _tapToContinue.Text = "menu.RACE_START_SCREEN".LocString();
            // Pins the caption's bottom 100 units above the viewport bottom, e.g. viewport Y 0,
            // height 1080 and text height 80 give Y = 900.
            _tapToContinue.Y = LocalViewport.Y + LocalViewport.Height - _tapToContinue.Height - 100;
		}

		private void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
		{
            Hide();
        }

        public override void Show(PopupData data)
		{
            base.Show(data);
            // The cast yields null for any other payload type, and the switch below dereferences
            // it without a check.
            _data = data.Data as RaceStartPopupArgs;

			// A mode with no case leaves the caption unchanged: the generic text from
			// ElementsSetup, unless an earlier Show on this instance replaced it.
			switch (_data.racingModeRules.racingMode)
			{
				// Faceoff and PINPOINT share one caption.
				case RacingProgression.RacingMode.Faceoff:
				case RacingProgression.RacingMode.PINPOINT:
					{
						_tapToContinue.Text = "menu.RACE_START_SCREEN_FACEOFF".LocString();
                        break;
					}
                case RacingProgression.RacingMode.TickingClock:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_TICKINGCLOCK".LocString();
                        break;
                    }
                case RacingProgression.RacingMode.CatchUp:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_CATCHUP".LocString();
                        break;
                    }
                case RacingProgression.RacingMode.Derby:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_DERBY".LocString();
                        break;
                    }
                case RacingProgression.RacingMode.StayInZone:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_STAYINZONE".LocString();
                        break;
                    }
                case RacingProgression.RacingMode.DragRace:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_DRAGRACE".LocString();
                        break;
                    }
                case RacingProgression.RacingMode.EmergencyStop:
                    {
                        _tapToContinue.Text = "menu.RACE_START_SCREEN_EMERGENCYSTOP".LocString();
                        break;
                    }
            }
        }
    }
}
