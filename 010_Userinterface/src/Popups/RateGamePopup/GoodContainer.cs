/*
 * Shows a row of star children and lights each child's "On" element up to a chosen index. When the
 * rate button is clicked, it records that index plus one as the rating with the game CRM, if one
 * exists, and then raises OnHide. SetStars sets the index that the later click records.
 */
using Game;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;

namespace UserInterface.Popups.RateGamePopup
{
    /// <summary>
    ///  GoodContainer Class
    /// </summary>
    [UIAsset("Menus/UITemplates/popup/rate_game_popup/good_container.ui")]
    public class GoodContainer : ContainerControl
    {
        public delegate void EventHide();
        /// <summary>
        /// Raised after the rating has been recorded; if nothing is subscribed, the click only
        /// records the rating.
        /// </summary>
        public EventHide OnHide;

        private int _starIndex;
        /// <summary>
        /// Turns the zero-based star index into a one-based rating, so index 2 gives 3; if SetStars
        /// is never called, the index stays 0 and the rating is 1.
        /// </summary>
        private int _starValue {
            get { return _starIndex + 1; }
        }

        private BitmapBase BitmapBase2111111;
        private IAPButton RateButton;
        private NineSliceSprite TextBg;
        private TextBase TopLabel;
        private TextBase Bottomlabel;
        private BitmapBase BitmapBase1;
        private BitmapBase BitmapBase;
        private BitmapBase BitmapBase2;
        private BitmapBase BitmapBase21;
        private BitmapBase BitmapBase211;
        private BitmapBase BitmapBase2111;
        private BitmapBase BitmapBase21111;
        private BitmapBase giorno;
        private ContainerControl Stars;

        public void SetStars(int starIndex)
        {
            _starIndex = starIndex;
            // Clearing first makes sure stars lit by an earlier, higher index go dark, so only
            // children 0 through starIndex end up lit; starIndex 1 lights the first two.
            ResetStars();

            for (int i = 0; i < Stars.NumChildren; i++)
            {
                // A negative index lights no star, and an index past the last child lights all of
                // them.
                if(i > starIndex) continue;

                ((ContainerControl) Stars.Children[i]).GetChildByName("On").Visible = true;
            }
        }
        
        private void ResetStars()
        {
            for (int i = 0; i < Stars.NumChildren; i++)
            {
                ((ContainerControl) Stars.Children[i]).GetChildByName("On").Visible= false;
            }
        }

        public void Show()
        {
            RateButton.SetLabel("menu.REVIEW".LocString(false));
            RateButton.onClick += OnRate;

            Visible = true;
        }

        private void OnRate()
        {
            // The CRM is looked up at click time; without one, no rating is stored, but OnHide
            // still fires.
            var gameCRM = GameDll.World.GetGameCRM();
            if (gameCRM != null)
            {
                gameCRM.MarkGameRatingCompleted(_starValue);
            }

            OnHide?.Invoke();
        }
    }
}
