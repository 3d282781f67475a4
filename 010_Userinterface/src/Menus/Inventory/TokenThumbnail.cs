/*
 * Builds an inventory thumbnail that shows a token's icon with its amount as centered text along
 * the bottom edge. The constructor reads the static sizeW and sizeH once to fix the bounds and
 * text layout, so they must be set before any thumbnail is created. SetContent then fills in the
 * icon and amount, scales the icon by token type and builds the tooltip data.
 */
using System;
using System.Linq;



using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Aspects;

using GameData = Game.Data;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Components;
using UserInterface.Components.Info;
using Ixtarex.Engine.UI.Flash.Text;

namespace UserInterface.Menus.Inventory
{
    class TokenThumbnail : Control, IToolTippable
    {
        [FastAccess(FastAccessType.All)]
        BitmapBase _icon;

        [FastAccess(FastAccessType.All)]
        Textfield _amount;

        [FastAccess(FastAccessType.GetOnly)]
        public static float sizeW { get; set; }

        [FastAccess(FastAccessType.GetOnly)]
        public static float sizeH { get; set; }

        [FastAccess(FastAccessType.GetOnly)]
        public TokenAmount data { get; private set; }

        const float _iconMargins = 10;

        public IToolTipData TooltipData { get; private set; }

        public TokenThumbnail()
        {
            MouseChildren = false;
            // Fixed at construction, so later changes to sizeW or sizeH leave existing thumbnails
            // unchanged.
            AnchorBounds = new Rectangle(0, 0, sizeW, sizeH);

            _icon = new BitmapBase();

            _icon.X = _iconMargins;
            _icon.Y = _iconMargins;

            AddChild(_icon);

            _amount = new Textfield();
            _amount.Width = sizeH;
            _amount.Height = sizeH / 4;
            _amount.Y = sizeH - _amount.Height;
            // Example: with sizeW 200 and sizeH 160, the text is 160 wide and 40 high, so X = 20 +
            // (200 - 160) / 2 = 40.
            _amount.X = _amount.Height / 2 + (sizeW - _amount.Width) / 2;
            _amount.FontSize = 50;
            _amount.FontName = "rajdhani_semibold";
            _amount.TextColor = 0x89E3F3u;
            _amount.Filters = UserInterface.Config.TextColors.LightBlueShadow;
            _amount.AntiSpillType = AntiSpillType.None;
            _amount.Align = TextFormatAlign.CENTER;
            _amount.VAlign = TextFormatVAlign.BOTTOM;

            AddChild(_amount);
        }

        public TokenThumbnail(TokenAmount data)
            : this()
        {
            SetContent(data);
        }

        public void SetContent(TokenAmount data)
        {
            this.data = data;
            _icon.Img = data.token.ProductionWheelIcon;
            if (data.token.Type == GameData.Token.EType.MIRACLE)
            {
                // Miracle icons are sized from 1.1 times the bounds width, with the scale copied
                // to keep proportions, then centered vertically and raised by half the amount text
                // height.
                _icon.Width = AnchorBounds.Width * 1.1f;
                _icon.ScaleY = _icon.ScaleX;
                _icon.Y = (AnchorBounds.Height - _icon.Height) / 2 - _amount.Height/2;
            }
            else
            {
                // Other icons fill the height minus a margin at top and bottom, and the width
                // follows from the copied scale.
                _icon.Height = AnchorBounds.Height - _iconMargins * 2;
                _icon.ScaleX = _icon.ScaleY;
            }

            // Centers the scaled icon horizontally, replacing the fixed margin set in the
            // constructor.
            _icon.X = (AnchorBounds.Width - _icon.Width) / 2;
            _amount.Text = data.amount.ToString();

            // Each call replaces the tooltip data with one for the new token, with its description
            // shown.
            TooltipData = new TokenToolTipData(data.token);
            (TooltipData as TokenToolTipData).ShowDesc = true;
        }
    }
}
