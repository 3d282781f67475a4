/*
 * Star picker for the rating popup. Show makes it visible, disables the rate button, hooks a tap
 * handler onto every star child and turns all stars off. A tap stores the tapped star's index,
 * enables the button, and lights every star up to that one with a staggered bounce. The button
 * then raises OnRateClick, and the owner reads StarValue to decide what comes next.
 */
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;

namespace UserInterface.Popups.RateGamePopup
{
    /// <summary>
    ///  RateStarContainer Class
    /// </summary>
    [UIAsset("Menus/UITemplates/popup/rate_game_popup/star_container.ui")]
    public class RateStarContainer : ContainerControl
    {
        public delegate void RateClick();
        public RateClick OnRateClick;

        private IAPButton RateButton;
        private TextBase Desciption;
        private NineSliceSprite BgStars;
        private BitmapBase GameLogo;
        private ContainerControl Stars;
        
        /// <summary>
        /// -1 means no star has been tapped, which makes StarValue 0.
        /// </summary>
        private int _starIndex = -1;
        public int StarValue
        {
            get { return _starIndex + 1; }
        }

        public void Show()
        {
            Visible = true;
            RateButton.SetLabel("menu.RATE_THE_GAME".LocString(false));
            // The button stays disabled until a star is tapped, so StarValue is at least 1
            // whenever OnRateClick fires from it.
            RateButton.Button.interactable = false;
            RateButton.onClick += OnButtonClick;

            for (int i = 0; i < Stars.NumChildren; i++)
            {
                ((ContainerControl)Stars.Children[i]).TouchTap += OnTapStar;
            }

            ResetStars();
        }

        private void OnTapStar(object sender, TouchEventArgs touchEvent)
        {
            // Uses the index, among Stars' children, of the event's current target, which is the
            // star whose handler fired.
            _starIndex = Stars.GetChildIndex(touchEvent.CurrentTarget as DisplayObject);
            RateButton.Button.interactable = true;

            // Resetting before lighting makes a lower choice turn off the higher stars.
            ResetStars();
            SetStars();
        }

        private void SetStars()
        {
            for(int i =0 ; i < Stars.NumChildren ; i++)
            {
                if(i > _starIndex) continue;

                ((ContainerControl)Stars.Children[i]).GetChildByName("On").Visible = true;
                // Only the stars that are lit bounce.
                Bump((ContainerControl)Stars.Children[i], i);
            }
        }

        private void Bump(ContainerControl star, int index)
        {
            star.ScaleX = star.ScaleY = 1.5f;
            // Each star starts at scale 1.5 and eases back to 1 over 420 with a delay of 50 times
            // its index, so the star at index 2 starts 100 later and the bounce runs from left to
            // right.
            Ixtarex.Engine.UI.Animation.Tween.To(star, 420f, new Ixtarex.Engine.UI.Animation.TweenProperties(new { ScaleX = 1f, ScaleY = 1f }, 50 * index, Ixtarex.Engine.UI.Animation.Easing.Back.EaseOut));
        }

        private void ResetStars()
        {
            for(int i =0 ; i < Stars.NumChildren ; i++)
            {
                ((ContainerControl)Stars.Children[i]).GetChildByName("On").Visible = false;
            }
        }

        private void OnButtonClick()
        {
            // Does nothing if no listener is attached.
            OnRateClick?.Invoke();
        }
    }
}
