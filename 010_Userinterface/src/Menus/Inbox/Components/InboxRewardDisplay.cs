/*
 * Shows one reward as a token icon above a quantity label inside a fixed 100 by 145 box, and
 * offers a token tooltip through IToolTippable. Init builds the children on stage add with a
 * placeholder icon and text. SetContent then swaps in the token's production-wheel icon, the
 * localized amount and tooltip data. It must follow Init because it uses those children.
 */
using System;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Game;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Components.Info;

namespace UserInterface.Menus.Inbox.Components
{
    public class InboxRewardDisplay : ContainerControl, IToolTippable, IFastAccess
    {
        UserInterface.Controls.BitmapBase _ico;
        UserInterface.Controls.TextBase _quantity;
        const float _icoMargin = 0f;
        const float _textMargin = 0f;

        public IToolTipData TooltipData { get; private set; }


        public InboxRewardDisplay()
        {
            AddedToStage += Init;
            // Child controls take no pointer input, so the whole box acts as one target.
            MouseChildren = false;
        }

        public void SetContent(Game.Data.Token token, int amount)
        {
            // The token's icon path is used as is, unlike the placeholder in Init, which gets the
            // folder prefix.
            _ico.Img = token.ProductionWheelIcon;
            TooltipData = new TokenToolTipData(token);
            (TooltipData as TokenToolTipData).ShowDesc = true;

            ScaleAndPlaceIco();

            _quantity.Text = amount.LocNumber();
        }

        /// <summary>
        /// Fills the height above the label and scales the icon uniformly, then centers it. With
        /// 145 - 50 = 95 px of height and a resulting width of 95, X = 50 - 47.5 = 2.5.
        /// </summary>
        void ScaleAndPlaceIco()
        {
            _ico.Height = AnchorBounds.Height - _quantity.Height;
            _ico.ScaleX = _ico.ScaleY;
            _ico.X = AnchorBounds.Width * 0.5f - _ico.Width * 0.5f;
        }

        void Init(object sender, EventArgs e)
        {
            AnchorBounds = new Rectangle(0, 0, 100, 145);

            _ico = new UserInterface.Controls.BitmapBase();
            _ico.Img = "Menus/assets/png/" + tokens.token_allseasontire;
            AddChild(_ico);

            _quantity = new UserInterface.Controls.TextBase
            {
                Name = "quantity",
                Width = AnchorBounds.Width - _textMargin,
                Height = 50,
                FontName = "rajdhani_semibold",
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                TextColor = 0xFFFFFF,
                FontSize = 30,
                AntiSpillType = AntiSpillType.None,
                Multiline = false,
                MouseEnabled = false,
                Text = "2",
                X = 0,
            };

            AddChild(_quantity);

            // Pins the label to the bottom of the box, so Y = 145 - 50 = 95.
            _quantity.Y = AnchorBounds.Height - _quantity.Height;

            // Runs only after the label exists, because it reads the label's height.
            ScaleAndPlaceIco();
        }
    }
}
