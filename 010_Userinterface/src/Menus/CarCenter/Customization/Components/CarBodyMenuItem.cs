/*
 * A tappable 466-by-304 menu tile that shows a background frame, a centred picture and a footer
 * caption. Init builds the children once at construction, and SetContent later swaps the picture
 * and caption and registers the action to run. A tap plays a short scale bounce, and the
 * registered action runs only when that bounce finishes, so the callback waits for the tween.
 * Removing the tile from the stage unhooks both the tap and removal handlers.
 */
using Ixtarex.Aspects;
using System;
using UserInterface.Assets;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Animation;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.CarCenter.Customization.Components
{
    class CarBodyMenuItem : ContainerControl
    {
        #region Members
        private BitmapBase _img;
        private BitmapBase _bg;
        private TextBase _footerLabel;
        private Action _onButtonClicked;
        #endregion

        #region Constructors
        public CarBodyMenuItem()
        {
            Init();
            RemovedFromStage += Destroy;
        }
        #endregion

        #region Methods

        private void Destroy(object sender, EventArgs e)
        {
            RemovedFromStage -= Destroy;

            TouchTap -= OnClick;
        }

        public void SetContent(string imgPath, string txt, Action OnButtonClicked)
        {
            // Actions are added, not replaced, so after two calls both actions run on each
            // completed tap.
            _onButtonClicked += OnButtonClicked;
            _img.Img = "Menus/assets/png/" + imgPath;
            // Re-centres the picture horizontally because the new image's width may differ; with
            // the 466 anchor width and a 300-wide image, X = 233 - 150 = 83.
            _img.X = AnchorBounds.Width * 0.5f - _img.Width * 0.5f;
            _footerLabel.Text = txt;
        }

        private void Init()
        {
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0f, 0f, 466, 304);

            _bg = new BitmapBase();
            _bg.Img = "Menus/assets/png/" + car_customization.btn_menu_custom;
            _bg.Width = AnchorBounds.Width;
            // Copies the horizontal scale produced by fitting the width, so the background keeps
            // its aspect ratio.
            _bg.ScaleY = _bg.ScaleX;
            // The decorative children ignore input, so taps reach the tile itself, where TouchTap
            // is attached.
            _bg.MouseEnabled = _bg.MouseChildren = false;
            AddChild(_bg);

            _img = new BitmapBase();
            _img.Img = "Menus/assets/png/" + car_customization.menu_officialcolors;
            _img.X = AnchorBounds.Width * 0.5f - _img.Width * 0.5f;
            AddChild(_img);
            _img.MouseEnabled = _img.MouseChildren = false;

            _footerLabel = new TextBase();
            _footerLabel.Width = 340;
            _footerLabel.Height = 60;
            _footerLabel.FontName = "Raleway_SemiBoldItalic";
            _footerLabel.TextColor = 0xD9E9F6;
            _footerLabel.Align = TextFormatAlign.Left;
            _footerLabel.VAlign = TextFormatVAlign.MIDDLE;
            _footerLabel.FontSize = 50;
            _footerLabel.AntiSpillType = AntiSpillType.None;
            _footerLabel.Text = "OFFICIAL";
            _footerLabel.X = 38;
            _footerLabel.Y = 222;
            _footerLabel.MouseEnabled = false;
            AddChild(_footerLabel);

            // The centred pivot is the point the bump's scaling works around.
            NormalizedPivot = new Vector2(0.5f, 0.5f);
            TouchTap += OnClick;
        }

        void OnClick(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Bump();
        }

        private void Bump()
        {
            // Jumps to 120% and eases back to 100% over 0.22 s; the tween takes milliseconds,
            // hence the factor of 1000.
            ScaleX = ScaleY = 1.2f;
            Tween.To(this, 0.22f * 1000,
                new TweenProperties(new { scaleX = 1, scaleY = 1 },
                    0f,
                    Easing.Quartic.EaseOut) { OnComplete = OnClickAction });
        }

        private void OnClickAction(System.Object sender)
        {
            _onButtonClicked?.Invoke();
        }
        #endregion
    }
}
