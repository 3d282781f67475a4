/*
 * Shows a badge made of a square notification image, a centred text field and a hidden exclamation
 * icon, all inside an inner container whose visibility shows or hides the whole badge. The
 * constructor builds these once. The three SetValue overloads then choose what is visible: a
 * number, a string where "!" swaps the text for the icon, or a flag that shows the icon.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine;

namespace UserInterface.Widgets
{
    class Notification : Control, IFastAccess
    {
        private ContainerControl _container;
        private Textfield _value;
        private BitmapBase _exclamationSprite;

        /// <summary>
        /// size is the side of the square, and a fontSize of -1 means the font size is derived from
        /// size.
        /// </summary>
        public Notification(float size, int fontSize = -1, string fontName = "rajdhani_semibold", bool colorizeBg = false, uint bgColor = 0, int textOffset = 0)
        {
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, size, size);

            _container = new ContainerControl();
            _container.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, size, size);
            AddChild(_container);

            BitmapBase img = new BitmapBase(Assets.common.notification);
            
            img.Width = size;
            img.ScaleY = img.ScaleX;
            _container.AddChild(img);

            if (colorizeBg)
            {
                // bgColor has an effect only when colorizeBg is true.
                Colorize.Tint(img, bgColor);
            }

            _value = new Textfield();
            _value.FontName = fontName;
            _value.TextColor = 0xFFFFFF;
            _value.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.CENTER;
            _value.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            _value.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            // The default font scales with the badge: size 60 gives 45, and size 40 gives 30.
            _value.FontSize = fontSize == -1 ? (int)(45f * size / 60f) : fontSize;
            // The text box copies the image bounds after scaling, so centre and middle alignment
            // centre the text on the image.
            _value.Width = img.Width;
            _value.Height = img.Height;
            _value.Y = textOffset;
            _container.AddChild(_value);

            _exclamationSprite = new BitmapBase();
            _exclamationSprite.AnchorReference = AnchorReference.Parent;
            _exclamationSprite.HAnchor = HorizontalAnchor.Center;
            _exclamationSprite.VAnchor = VerticalAnchor.Middle;
            _exclamationSprite.Img = "Menus/assets/png/newUIAssets/icons/exclamation_icon_small.png";
            // The icon stays 32 by 32 whatever the badge size and is centred on its parent through
            // the anchors.
            _exclamationSprite.Size = new Vector2(32, 32);
            _container.AddChild(_exclamationSprite);
            _exclamationSprite.Visible = false;
        }

        public void SetValue(int value)
        {
            _value.Text = value.ToString();
            // Zero or negative counts hide the badge, but the text is still updated.
            _container.Visible = value > 0;
        }

        public void SetValue(string value)
        {
            // A null value keeps the old text, and the badge is then hidden by the check below.
            if (value != null)
                _value.Text = value;

            _exclamationSprite.Visible = value == "!";
            _value.Visible = !(value == "!");
            _container.Visible = !string.IsNullOrEmpty(value);
        }

        public void SetValue(bool value)
        {
            // The text field's visibility is left as earlier calls set it.
            _exclamationSprite.Visible = value;
            _container.Visible = value;
        }
    }
}
