/*
 * Draws one color swatch as layered bitmaps sized from the static width and height, with a
 * selection frame and a custom-color icon that callers can show or hide. SetContent tints the
 * swatch shape to the given color and records the item's index and initial selection state.
 */
namespace UserInterface.Menus.CarCenter.Customization.Components
{
    using UserInterface.Assets;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Geom;
    using UserInterface.Utilities;
    using UserInterface.Controls;

    internal class CarCustomizationOfficialColorItem : Control
    {
        /// <summary>
        /// Shared by every instance and read only in the constructor, so it must be set before
        /// items are built. Changing it later does not resize existing items.
        /// </summary>
        public static float width { get; set; }
        public static float height { get; set; }
        // index is in terms of the list of colors it belongs to 
        public int index { get; private set; }

        BitmapBase _customColorIcon ;
        BitmapBase _selected        ;
        BitmapBase _color           ;
        BitmapBase _shadow          ; 
        BitmapBase _gradient        ;
        
        public CarCustomizationOfficialColorItem()
        {
            Name = "OfficialColorItem";
            // Keeps taps on the item itself rather than on its bitmap layers.
            MouseChildren = false; 
            
            AnchorBounds = new Rectangle(0, 0, width, height);

            // The layers are inset from the bounds so each edge shows beneath the next one. With
            // width 100, the shadow is 98 wide at 1, the shape 96 wide at 2 and the gradient 86
            // wide at 7.
            _shadow = new BitmapBase(car_customization.swatch_dropshadow);
            _shadow.Width = width - 2;
            _shadow.Height = height- 2;
            _shadow.X = 1;
            _shadow.Y = 1;
            AddChild(_shadow);

            _color = new BitmapBase(car_customization.swatch_shape);
            _color.Width = width - 4;
            _color.Height = height- 4;
            _color.X = 2;
            _color.Y = 2;
            AddChild(_color);

            _gradient = new BitmapBase(car_customization.swatch_gradient);
            _gradient.Width =  width - 14;
            _gradient.Height = height - 14;
            _gradient.X = 7;
            _gradient.Y = 7;
            AddChild(_gradient);

            _customColorIcon = new BitmapBase(car_customization.menu_custom_colors);
            _customColorIcon.Width = width * 0.5f;
            // Copying ScaleX keeps the icon's aspect ratio. With width 100, the icon is 50 wide at
            // X 25, with its top at the vertical middle.
            _customColorIcon.ScaleY = _customColorIcon.ScaleX;
            _customColorIcon.X = width * 0.5f - _customColorIcon.Width * 0.5f;
            _customColorIcon.Y = height * 0.5f;
            AddChild(_customColorIcon);
            _customColorIcon.Visible = false;

            _selected = new BitmapBase(car_customization.swatch_selected);
            // The frame is larger than the item and centered, so it overhangs every edge. With
            // width 100, it is 135 wide at X -17.5.
            _selected.Width = width * 1.35f;
            _selected.Height = height * 1.3f;
            _selected.X = width * 0.5f  - _selected.Width * 0.5f;
            _selected.Y = height * 0.5f - _selected.Height * 0.5f;
            AddChild(_selected);
        }

        public void SetContent(Ixtarex.Engine.Color color, string name, int index, bool selected)
        {
            this.index = index;
            _selected.Visible = selected;

            // Only the shape layer is tinted; the shadow and gradient keep their own colors.
            Colorize.Tint(_color, color.ToColor32().ToARGB(), 100);
        }

        public void Select()
        {
            _selected.Visible = true;
        }

        public void Deselect()
        {
            _selected.Visible = false;
        }

        internal void SetCustom(bool isCustomColor)
        {
            _customColorIcon.Visible = isCustomColor;
        }
    }
}
