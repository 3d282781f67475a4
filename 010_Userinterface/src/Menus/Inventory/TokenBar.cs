/*
 * Shows a horizontal row of token cells, each a dark nine-slice panel holding the token's
 * production wheel icon and its amount as right-aligned text. Cells are children of an inner
 * container that a HorizontalLayout positions with the given spacing, centered vertically and
 * anchored to the right by default. SetContent replaces every cell on each call and then reruns
 * the layout.
 */
using System.Collections.Generic;
using UserInterface.Widgets;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Data;

namespace UserInterface.Menus.Inventory
{
    internal class TokenBar : Control
    {
        private ContainerControl _container;
        private HorizontalLayout _layout;
        /// <summary>
        /// Width of every token cell; cell height is always the bar's own height.
        /// </summary>
        private float _itemWidth;

        public TokenBar(float width, float height, float itemWidth, float itemSpacing, HorizontalAnchor hAnchor = HorizontalAnchor.Right)
        {
            _itemWidth = itemWidth;
            AnchorBounds = new Rectangle(0, 0, width, height);

            _container = new ContainerControl();
            _container.AnchorBounds = new Rectangle(0, 0, width, height);
            AddChild(_container);

            _layout = new HorizontalLayout();
            _layout.HSpacing = itemSpacing;
            _layout.HAnchor = hAnchor;
            _layout.VAnchor = VerticalAnchor.Center;
            // The layout only arranges children of _container, so cells must be added there rather
            // than to the bar itself.
            _layout.Container = _container;
        }

        public void SetContent(List<KeyValuePair<Token, int>> tokens)
        {
            // Old cells are discarded first, so an empty list leaves the bar blank.
            _container.RemoveAllChildren();

            foreach (var token in tokens)
                _container.AddChild(CreateToken(_itemWidth, AnchorBounds.Height, token.Key, token.Value));

            // Runs after all cells are added so spacing and anchoring take every cell into
            // account.
            _layout.UpdateLayout();
        }


        private ContainerControl CreateToken(float width, float height, Token token, int amount)
        {
            var tokenCont = new ContainerControl();
            tokenCont.AnchorBounds = new Rectangle(0f, 0f, width, height);

			var panelBackground = new NineSliceSprite("Menus/assets/png/" + Assets.Hud.bg_dark, width, height, 5f, 15f, 10f, 15f);
			tokenCont.AddChild(panelBackground);

            var icon = new UserInterface.Controls.BitmapBase();
            icon.Img = token.ProductionWheelIcon;
            icon.Height = height;
            // Copies the vertical scale set by Height onto the horizontal one so the icon scales
            // uniformly.
            icon.ScaleX = icon.ScaleY;
            icon.Y = -10f;
            tokenCont.AddChild(icon);

            var text = new Textfield();
            // Leaves a 15 gap after the icon and a 20 margin on the right; for width 200 and icon
            // width 60 the text spans X 75 to 180.
            text.Width = width - icon.Width - 35f;
            text.Height = height;
            text.X = icon.Width + 15f;
			text.FontSize = 45;
			text.FontName = "rajdhani_semibold";
			text.TextColor = 0xFFFFFF;
			text.AntiSpillType = AntiSpillType.None;
			text.Align = TextFormatAlign.Right;
			text.VAlign = TextFormatVAlign.Center;
            text.Text = amount.ToString();
			tokenCont.AddChild(text);

            return tokenCont;
        }
    }
}
