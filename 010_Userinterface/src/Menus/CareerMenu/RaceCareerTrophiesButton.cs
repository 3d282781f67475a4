/*
 * Builds a fixed 350 by 105 career panel: a half-transparent black band, a gold trophy image, a
 * trophy count label, and a reward button with a notification badge on its corner. The constructor
 * runs Init, which creates and positions every child, so the label and badge exist before
 * TrophyAmount or SetNotification are used. TrophyAmount writes its value into the label, and
 * SetNotification passes a count to the badge.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;

using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.CareerMenu
{
    class RaceCareerTrophiesButton : ContainerControl
    {

        private int _trophyAmount = 0;

        public int TrophyAmount
        {
            get
            {
                return _trophyAmount;
            }

            set
            {
                _trophyAmount = value;
                // The stored value is shown as localized number text, so the label always reflects
                // the last value set.
                _amountTrophyLabel.Text = _trophyAmount.LocNumber();
            }
        }

        private TextBase _amountTrophyLabel;
        private Notification _notification;

        public RaceCareerTrophiesButton()
        {
            Init();
        }

        void Init()
        {

            this.AnchorBounds = new Rectangle(0, 0, 350.0f, 105.0f);

            // The band is 90% of the width and 60% of the height, 315 by 63, and is centred
            // vertically at Y = 52.5 - 31.5 = 21.
            RectangleSprite areaRS = new RectangleSprite(new Rectangle(0, 0, this.AnchorBounds.Width * 0.9f, this.AnchorBounds.Height * 0.6f), Color32.Black, Color32.Black);
            areaRS.Alpha = 0.5f;
            areaRS.Y = this.AnchorBounds.Height * 0.5f - areaRS.Height * 0.5f;
            this.AddChild(areaRS);

            //trophy
            BitmapBase trophyBmp = new BitmapBase();
            trophyBmp.Img = "Menus/assets/png/" + tle.img_trophy_gold;
            trophyBmp.Height = this.AnchorBounds.Height;
            // The image first takes the full control height, then ScaleX copies ScaleY so the
            // horizontal scale matches the vertical one.
            trophyBmp.ScaleX = trophyBmp.ScaleY;
            trophyBmp.X = 10.0f;
            this.AddChild(trophyBmp);

            FancyButton rewardsButton;

            // The button is 1.1 times the trophy height wide and as tall as the trophy, then is
            // pinned to the right edge and centred vertically.
            rewardsButton = MenuUtils.CreateBitmapButton(trophyBmp.Height * 1.1f, trophyBmp.Height, common.btn_reward, null, null);
            rewardsButton.X = this.AnchorBounds.Width - rewardsButton.AnchorBounds.Width;
            rewardsButton.Y = this.AnchorBounds.Height * 0.5f - rewardsButton.AnchorBounds.Height * 0.5f;

            this.AddChild(rewardsButton);


            _notification = new Notification(40.0f);
            // The badge's right edge lines up with the button's right edge, and the badge sits 20%
            // of its own height above the button's top.
            _notification.X = rewardsButton.X + rewardsButton.Width - _notification.Width; ;
            _notification.Y = rewardsButton.Y - _notification.Height * 0.2f;


            this.AddChild(_notification);

            _amountTrophyLabel = new TextBase();
            _amountTrophyLabel.Name = "_amountTrophyLabel";
            _amountTrophyLabel.FontSize = 50;
            // The label fills the gap between the trophy's right edge and the button, for example
            // 350 - (10 + trophy width + button width).
            _amountTrophyLabel.Width = this.AnchorBounds.Width - (trophyBmp.X + trophyBmp.Width + rewardsButton.AnchorBounds.Width);
            _amountTrophyLabel.Height = areaRS.Height*0.95f;
            _amountTrophyLabel.FontName = Constants.RAJDHANI_SEMIBOLD;
            _amountTrophyLabel.TextColor = TextColors.MenuLightBlue;
            _amountTrophyLabel.Filters = TextColors.LightBlueShadow;
            _amountTrophyLabel.Align = TextFormatAlign.CENTER;
            _amountTrophyLabel.VAlign = TextFormatVAlign.CENTER;
            _amountTrophyLabel.Multiline = false;
            _amountTrophyLabel.MouseEnabled = false;
            _amountTrophyLabel.Text = "999";

            _amountTrophyLabel.X = trophyBmp.X + trophyBmp.Width;
            _amountTrophyLabel.Y = this.AnchorBounds.Height * 0.5f - _amountTrophyLabel.Height * 0.5f;

            this.AddChild(_amountTrophyLabel);

        }

        /// <summary>
        /// Forwards the claimable reward count to the badge.
        /// </summary>
        internal void SetNotification(int claimableRewards)
        {
            _notification.SetValue(claimableRewards);
        }

    }
}
