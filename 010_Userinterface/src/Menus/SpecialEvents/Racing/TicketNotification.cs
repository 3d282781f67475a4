/*
 * Builds a 128 by 128 ticket notification: a caret bitmap fills the width, and a container above
 * the bottom 30 units holds one icon per token. A horizontal layout bound to that container
 * centers the icons, and it is run once, after all icons are added.
 */
using Game.Data;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using System.Collections.Generic;
using UserInterface.Assets;
using UserInterface.Controls;

namespace UserInterface.Menus.SpecialEvents.Racing
{
    internal class TicketNotification : Control
    {
        private ContainerControl _ticketsContainer;
        private HorizontalLayout _layout;

        private const float _width = 128f;
        private const float _height = 128f;
        private const float _caretHeight = 30f;
        private const float _iconSize = 65f;

        public TicketNotification(List<Token> tickets)
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            // Pivot (64, 128) is the bottom-center, so the control's position marks the middle of
            // its lower edge.
            Pivot = new Ixtarex.Engine.Vector2(_width / 2, _height);
            MouseChildren = false;

            BitmapBase caret = new BitmapBase(notification.notification_ticket, false, 50, 50);
            caret.Width = _width;
            // Copying ScaleX into ScaleY keeps the caret's aspect ratio after its width is forced
            // to 128.
            caret.ScaleY = caret.ScaleX;
            AddChild(caret);

            _ticketsContainer = new ContainerControl();
            // Container height is 128 - 30 = 98, so icons are centered in the area above the
            // caret's bottom strip.
            _ticketsContainer.AnchorBounds = new Rectangle(0, 0, _width, _height - _caretHeight);
            AddChild(_ticketsContainer);

            _layout = new HorizontalLayout();
            _layout.HAnchor = HorizontalAnchor.Center;
            _layout.VAnchor = VerticalAnchor.Center;
            // Spacing of -65 pulls each icon back by 65 units, so icons 65 wide land on the same x
            // and stack.
            _layout.HSpacing = -_iconSize;

            _layout.Container = _ticketsContainer;

            foreach (Token token in tickets)
            {
                BitmapBase ticketIcon = new BitmapBase(token.BubbleImagePath, false, 50, 50);
                ticketIcon.Height = _iconSize;
                ticketIcon.ScaleX = ticketIcon.ScaleY;
                _ticketsContainer.AddChild(ticketIcon);
            }

            // Positions are computed only here; with an empty token list only the caret shows.
            _layout.UpdateLayout();
        }
    }
}
