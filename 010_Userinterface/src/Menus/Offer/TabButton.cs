/*
 * Builds a fixed-size tab button made of two stacked nine-slice backgrounds, an icon, a
 * left-aligned label and a right-aligned storage text. The constructor stores the size, icon path
 * and text, and then Init creates the children in drawing order. Selected picks which background
 * shows and gives the label, the storage text and the icon one shared colour for each state.
 * StorageString narrows the label so that it stops short of the storage text.
 */
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Utilities;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.Offer
{
    public class TabButton : ContainerControl, IFastAccess
    {
        private NineSliceSprite _bg;
        private NineSliceSprite _bgSelected;
        private BitmapBase _ico;
        private TextBase _label;
        private TextBase _storageAmount;

        public string Label
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public string StorageString
        {
            get => _storageAmount.Text;
            set
            {
                _storageAmount.Text = value;
                // The label keeps whatever width is left after the storage text, the label's own X
                // and a 30 margin. For example, a tab 400 wide with the label at X 110 and storage
                // text 60 wide gives 400 - 60 - 110 - 30 = 200.
                _label.Width = AnchorBounds.Width - _storageAmount.TextWidth - _label.X - 30;
            }
        }

        private bool _selected = false;

        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;

                // After any set, exactly one of the two backgrounds is visible.
                _bgSelected.Visible = _selected;
                _bg.Visible = !_selected;

                // The label, the storage text and the icon always receive the same colour, so they
                // change together.
                if (!_selected)
                {
                    _label.TextColor = 0x617B9D;
                    _storageAmount.TextColor = 0x617B9D;
                    _ico.Tint(0x617B9D);
                }
                else
                {
                    _label.TextColor = 0xB8F1FF;
                    _storageAmount.TextColor = 0xB8F1FF;
                    _ico.Tint(0xB8F1FF);
                }
            }
        }

        private string _icoPath = string.Empty;

        private string _text;
        private float _width;
        private float _height;

        #region constructors

        public TabButton(float width, float height, string icoPath, string text)
        {
            _icoPath = icoPath;
            _text = text;
            _width = width;
            _height = height;

            Init();
        }

        #endregion

        private void Init()
        {
            var anchorBounds = new Rectangle(0, 0, _width, _height);
            AnchorBounds = anchorBounds;

            // HitRect takes the same rectangle as AnchorBounds, so the tap area matches the tab's
            // nominal size and not the larger backgrounds.
            HitRect = AnchorBounds;

            //BG Normal
            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.bg_tab, _width + 20, _height + 20, 0, 28, 0,
                28);
            // Each background is 20 wider and taller than the tab and offset by (-10, -8). It
            // therefore spills 10 on each side, 8 above and 12 below.
            _bg.X = -10;
            _bg.Y = -8;

            AddChild(_bg);
            // Children ignore the mouse so that input reaches the container itself.
            _bg.MouseEnabled = _bg.MouseChildren = false;


            //BG Selected
            _bgSelected = new NineSliceSprite("Menus/assets/png/" + Assets.common.tab_selected, _width + 20,
                _height + 20, 0, 28, 0, 28);
            _bgSelected.X = -10;
            _bgSelected.Y = -8;

            // This background is added after the normal one, so it draws on top. Both stay visible
            // until Selected is first set.
            AddChild(_bgSelected);
            _bgSelected.MouseEnabled =
                _bgSelected.MouseChildren = false;


            _ico = new BitmapBase();
            _ico.Img = _icoPath;
            _ico.Height = 40;
            // Height is fixed at 40, and copying ScaleY into ScaleX keeps the icon's proportions.
            _ico.ScaleX = _ico.ScaleY;
            _ico.X = 30;
            _ico.Y = 15;
            AddChild(_ico);
            _ico.MouseEnabled = _ico.MouseChildren = false;

            _label = new TextBase();
            _label.Name = "_label";
            // The label starts at full tab width; StorageString narrows it later.
            _label.Width = AnchorBounds.Width;
            _label.Height = _height;
            _label.FontName = Constants.RAJDHANI_SEMIBOLD;
            _label.Align = TextFormatAlign.LEFT;
            _label.VAlign = TextFormatVAlign.MIDDLE;
            _label.TextColor = 0x0;
            _label.FontSize = 40;
            _label.AntiSpillType = AntiSpillType.None;
            _label.Multiline = true;

            _label.MouseEnabled = false;

            AddChild(_label);

            _label.Text = _text;
            // This colour lasts only until Selected is first set.
            _label.TextColor = 0x757887;

            // The label begins 20 to the right of the icon's scaled edge. StorageString's width
            // formula depends on this X.
            _label.X = _ico.X + _ico.Width + 20;

            _storageAmount = new TextBase();
            _storageAmount.Name = "_storageAmount";
            // Right alignment inside a box 35 narrower than the tab keeps the amount 35 in from
            // the tab's right edge.
            _storageAmount.Width = AnchorBounds.Width - 35;
            _storageAmount.Height = _height;
            _storageAmount.FontName = Constants.RAJDHANI_SEMIBOLD;
            _storageAmount.Align = TextFormatAlign.RIGHT;
            _storageAmount.VAlign = TextFormatVAlign.MIDDLE;
            _storageAmount.FontSize = 40;
            _storageAmount.Multiline = true;

            _storageAmount.MouseEnabled = false;

            AddChild(_storageAmount);

            _storageAmount.TextColor = 0x757887;
        }
    }
}
