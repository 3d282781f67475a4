/*
 * Stacks controls vertically inside a padded nine-slice background that grows with each added
 * item. The content container is inset by the margins and laid out by a centred VerticalLayout.
 * AddItem lengthens the container, resizes this control and the background, then reruns the
 * layout.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Widgets
{
    class ContextualMenu : Control
    {
        ContainerControl _content;
        VerticalLayout _contentLayout;
        NineSliceSprite _bg;

        float _margins;
        float _itemSpacing;

        public ContextualMenu(float width, float itemSpacing, float contentMargins, string bgImg)
        {
            _margins = contentMargins;
            _itemSpacing = itemSpacing;

            //init
            AnchorBounds = new Rectangle(0, 0, width, _margins * 2f);
            _bg = new NineSliceSprite(bgImg, AnchorBounds.Width, AnchorBounds.Height, 0, 0, 0, 0);
            AddChild(_bg);

            _content = new ContainerControl();
            _content.AnchorBounds = new Rectangle(0f, 0f, width - _margins * 2f, 0f);
            _content.X = _margins;
            _content.Y = _margins;
            AddChild(_content);

            _contentLayout = new VerticalLayout();
            _contentLayout.HAnchor = HorizontalAnchor.CENTER;
            _contentLayout.VSpacing = itemSpacing;
            _contentLayout.Container = _content;
        }

        public void AddItem(Control item)
        {
            _content.AddChild(item);

            // The content height keeps one trailing spacing per item, and the outer height
            // subtracts that spacing and adds both margins. With margins 10, spacing 5 and items
            // 30 and 40 tall, the content grows 0 → 35 → 80 and the menu grows 20 → 50 → 95.
            float height = _content.AnchorBounds.Height + item.AnchorBounds.Height;
            _content.AnchorBounds = new Rectangle(0f, 0f, _content.AnchorBounds.Width, height + _itemSpacing);

            AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, _content.AnchorBounds.Height - _itemSpacing + _margins * 2f);

            _bg.Resize(AnchorBounds.Width, AnchorBounds.Height);
            _contentLayout.UpdateLayout();
        }
    }
}
