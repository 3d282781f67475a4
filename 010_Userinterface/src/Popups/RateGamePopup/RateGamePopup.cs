/*
 * Runs the rating popup as a small step machine held in _currentStep. It opens on the star picker,
 * and when the picker's rate button fires, OnClickRate sends ratings above 3 to Good and the rest
 * to Bad, then runs SetupCurrentStep again. Good closes the popup, while Bad swaps in the feedback
 * container under a new title. Both record the picked value with the game CRM when one exists, and
 * closing from the window's button records 0 instead.
 */
using Game;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Popups.RateGamePopup
{
    /// <summary>
    ///  RateGamePopup Class
    /// </summary>
    [UIAsset("Menus/UITemplates/popup/rate_game_popup/rate_game_popup.ui")]
    public class RateGamePopup : PopupBase
    {
        public enum RateGameStep
        {
            Stars,Good,Bad
        }
        
        //------------------------------------------------------------------------------------------
        // Members
        //------------------------------------------------------------------------------------------

        private TopBarWindow Window;
        /// <summary>
        /// Each access looks the child up by name again; the result is null if the child is missing
        /// or has another type.
        /// </summary>
        private Textfield _title => Window.topBar.GetChildByName("title") as Textfield;
        private RateStarContainer _starContainer => Window.content.GetChildByName("StarContainer") as RateStarContainer;
        private BadContainer _badContainer => Window.content.GetChildByName("BadContainer") as BadContainer;
        
        /// <summary>
        /// Starts as Stars, the first enum member; only OnClickRate changes it.
        /// </summary>
        private RateGameStep _currentStep;
        
        //------------------------------------------------------------------------------------------
        // UI building
        //------------------------------------------------------------------------------------------

        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            //Add Background
            var screen = LocalViewport;
            // The rectangle covers the whole viewport and is inserted at index 0, so it sits
            // behind the window, and its half alpha dims the screen.
            var background = new RectangleSprite(screen, Color32.Black, Color32.Black, 1.0f, -1, -1);
            background.Alpha = 0.5f;
            AddChildAt(background, 0);

            Window.HAnchor = HorizontalAnchor.CENTER;
            Window.VAnchor = VerticalAnchor.MIDDLE;
            // Removed again in Destroy.
            Window.closeButton.onClick += OnClickClose;
        }

        //------------------------------------------------------------------------------------------
        // Game logic
        //------------------------------------------------------------------------------------------

        public override void Show(PopupData data)
        {
            base.Show(data);
            
            SetupCurrentStep();
        }

        private void SetupCurrentStep()
        {
            // Both containers are hidden first so that only the current step's container ends up
            // visible; Good leaves both hidden because it closes the popup.
            _badContainer.Visible = false;
            _starContainer.Visible = false;

            var gameCRM = GameDll.World.GetGameCRM();
            
            switch (_currentStep)
            {
                case RateGameStep.Stars:
                    _title.Text = "menu.RATE_THE_GAME".LocString(false);
                    _starContainer.Show();
                    // Subscribed whenever the Stars step is set up; OnClickRate removes it before
                    // changing the step.
                    _starContainer.OnRateClick += OnClickRate;
                    break;
                case RateGameStep.Good:
                    Hide();
                    // The rating is recorded only when a CRM is available.
                    gameCRM?.MarkGameRatingCompleted(_starContainer.StarValue);
                    break;
                case RateGameStep.Bad:
                    _title.Text = "menu.TELL_US".LocString(false);
                    _badContainer.Show();
                    // The Bad step stores the rating as soon as the feedback view appears.
                    gameCRM?.MarkGameRatingCompleted(_starContainer.StarValue);
                    break;
            }
        }

        private void OnGoodContainerHide()
        {
            Hide();
        }

        private void OnClickRate()
        {
            _starContainer.OnRateClick -= OnClickRate;

            // Tapping the fourth star gives index 3 and StarValue 4, which leads to Good; tapping
            // the third gives 3, which leads to Bad.
            if (_starContainer.StarValue > 3)
            {
                _currentStep = RateGameStep.Good;
            }
            else
            {
                _currentStep = RateGameStep.Bad;
            }

            SetupCurrentStep();
        }

        private void OnClickClose()
        {
            var gameCRM = GameDll.World.GetGameCRM();
            if (gameCRM != null)
            {
                // 0 is recorded here instead of the picker's value, so closing counts as done
                // without a rating.
                gameCRM.MarkGameRatingCompleted(0);
            }
            
            Hide();
        }

        protected override void Destroy(object sender, System.EventArgs e)
        {
            // Removes the handler added in ElementsSetup before the base teardown runs.
            Window.closeButton.onClick -= OnClickClose;
            base.Destroy(sender, e);
        }
    }
}
