/*
 * Draws one reward card of fixed 275 by 375 size: a tinted background, a reward image, labels, a
 * notification badge and a diagonal shine stripe clipped to the card. All children are built in
 * Init once the card is added to the stage. SetContent and StartAnim must therefore only be called
 * after that, or the child fields are still null. Each SetContent overload sets the tooltip data,
 * loads the image and centres it vertically, and fills or hides the labels. StartAnim then sweeps
 * the shine across the card.
 */
using System;
using Game.Data;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using UserInterface.Components.Info;
using UserInterface.Controls;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Utilities;

namespace UserInterface.Popups.SpecRewards
{
    [FastAccess]
    public class SpecPopupRewardItem : Sprite, IToolTippable
    {
        // TOOLTIP
        public IToolTipData TooltipData { get; private set; }

        public RectangleSprite bounds;

        private NineSliceSprite _bg;

        private TextBase _unlockLabel;
        private TextBase _rewardName;
        private TextBase _quantity;

        private BitmapBase _rewardImage;
        private Notification _notif;
        private BitmapBase _shine;
        private RectangleSprite _shineMask;

        private Tween _animShine;

        public SpecPopupRewardItem()
        {
            AddedToStage += Init;
        }

        public void SetContent(Building data)
        {
            TooltipData = new BuildingToolTipData(data);
            TooltipData.ShowDesc = true;

            _unlockLabel.Visible = true;
            _quantity.Text = "";

            _rewardImage.Img = data.ShopImagePath;
            // Fits the image to the card width less a 50 pixel margin on each side (275 - 100 =
            // 175), then copies the horizontal scale to the vertical one so the aspect ratio is
            // kept.
            _rewardImage.Width = bounds.Width - 100;
            _rewardImage.ScaleY = _rewardImage.ScaleX;
            _rewardImage.X = 50;
            // Centres vertically: with the 375-high bounds and an image 175 high, Y = 187.5 - 87.5
            // = 100.
            _rewardImage.Y = bounds.Height * .5f - _rewardImage.Height * .5f;
            _rewardName.Text = "";
        }
        public void SetContent(Token data)
        {
            TooltipData = new TokenToolTipData(data);
            TooltipData.ShowDesc = true;

            _unlockLabel.Visible = true;
            _quantity.Text = "";

            _rewardImage.Img = data.ProductionWheelIcon;
            _rewardImage.Width = bounds.Width - 100;
            _rewardImage.ScaleY = _rewardImage.ScaleX;
            _rewardImage.X = 50;
            _rewardImage.Y = bounds.Height * .5f - _rewardImage.Height * .5f;
            _rewardName.Text = "";
            // Places the quantity text so that its bottom edge sits 20 pixels below the image's
            // bottom edge.
            _quantity.Y = _rewardImage.Y + _rewardImage.Height - _quantity.TextHeight + 20;

        }
        public void SetContent(Game.Utils.TokenTables.ITokenTableEntry data)
        {
            _unlockLabel.Visible = false;
            TooltipData = new TokenToolTipData(data.Token);
            TooltipData.ShowDesc = true;

            // Weekly reward tokens show the bare amount, and every other token type gets an X
            // prefix, so an amount of 3 reads X3.
            if (data.Token.Type == Token.EType.WEEKLY_REWARD)
                _quantity.Text = data.Amount.ToString();
            else
                _quantity.Text = "X" + data.Amount.ToString();

            _rewardImage.Img = data.Token.ProductionWheelIcon;
            _rewardImage.Width = bounds.Width - 100;
            _rewardImage.ScaleY = _rewardImage.ScaleX;
            _rewardImage.X = 50;
            _rewardImage.Y = bounds.Height * .5f - _rewardImage.Height * .5f;
            _rewardName.Text = "";
            _quantity.Y = _rewardImage.Y + _rewardImage.Height - _quantity.TextHeight + 20;
        }

        public void StartAnim()
        {
            // Moves the shine from its start set in Init (X -150, Y at the card's bottom edge)
            // toward (550, -150) with a circular ease-out, carrying the rotated stripe diagonally
            // up across the card. The tween is kept in _animShine.
            _animShine = Tween.To(_shine, 1420, new TweenProperties((550, -150), 250, Easing.Circular.EaseOut));
        }

        private void Init(object sender, EventArgs e)
        {
            // With MouseChildren off, pointer events go to the card itself rather than to its
            // labels or image.
            MouseChildren = false;
            bounds = new RectangleSprite(new Rectangle(0, 0, 275, 375));
            bounds.Alpha = 0.2f;
            AddChild(bounds);

            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.specializations.background_main, bounds.Width, bounds.Height);
            AddChild(_bg);
            Colorize.Tint(_bg, 0x283242, 1f);
            _rewardImage = new BitmapBase();
            AddChild(_rewardImage);

            _unlockLabel = new TextBase();
            _unlockLabel.Name = "unlockLabel";
            _unlockLabel.Width = bounds.Width;
            _unlockLabel.FontName = "rajdhani_semibold";
            _unlockLabel.Align = TextFormatAlign.Center;
            _unlockLabel.Text = "//Unlock";
            _unlockLabel.TextColor = 0x8491bc;
            _unlockLabel.FontSize = 25;
            AddChild(_unlockLabel);
            _unlockLabel.Visible = false;

            _rewardName = new TextBase();
            _rewardName.Name = "rewardName";
            _rewardName.Width = bounds.Width;
            _rewardName.FontName = "rajdhani_semibold";
            _rewardName.Align = TextFormatAlign.Center;
            _rewardName.Text = "//rewardNaemememem";
            _rewardName.TextColor = 0xffffff;
            _rewardName.FontSize = 35;
            _rewardName.Multiline = true;

            AddChild(_rewardName);

            _quantity = new TextBase();
            _quantity.Name = "quantity";
            _quantity.Width = bounds.Width;
            _quantity.FontName = "rajdhani_semibold";
            _quantity.Align = TextFormatAlign.Center;
            _quantity.Text = "12155";
            _quantity.TextColor = 0xffffff;
            _quantity.FontSize = 45;
            AddChild(_quantity);

            // The mask has the card's size, so the shine stripe is only visible inside the card.
            // The stripe is wider than the card and rotated 45 degrees.
            _shineMask = new RectangleSprite(new Rectangle(0, 0, 275, 375));
            AddChild(_shineMask);
            _shine = new BitmapBase(Assets.common.panel_bg, false, 50, 50);
            _shine.Alpha = 0.6f;
            _shine.Center();
            AddChild(_shine);
            Colorize.Tint(_shine, 0xB8EDFF, 1f);
            _shine.Mask = _shineMask;
            _shine.Width = 550;
            _shine.RotationZ = 45;
            _shine.Height = 100;
            _shine.X = -150;
            _shine.Y = bounds.Height;
            

            _notif = new Notification(60, -1, "rajdhani_semibold");
            _notif.SetValue(true);
            AddChild(_notif);      
               

            // Runs last because it reads the name's text height and the badge width, which only
            // exist once the children are built.
            AlignAssets();
        }

        private void AlignAssets()
        {
            _unlockLabel.Y = bounds.Y + 25;
            // Bottom-aligns the name 15 pixels above the card's lower edge, using its text height
            // at this moment.
            _rewardName.Y = bounds.Y + bounds.Height - _rewardName.TextHeight - 15;
            // Pins the badge to the card's top-right corner.
            _notif.X = bounds.Width - _notif.Width;
            _notif.Y = bounds.Y;
        }
    }
}
