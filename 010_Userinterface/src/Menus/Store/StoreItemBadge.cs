/*
 * Builds a fixed-size store badge: a nine-slice background stretched to the given width and
 * height, with a centred multiline label drawn over it. The constructor stores every setting in
 * fields and then runs Init once, which creates both children from those fields, so changing a
 * field later does not rebuild them. The label is inset from the badge edges by the text margin on
 * each side.
 */
using Newtonsoft.Json;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Util;
using System.Linq.Expressions;
using UserInterface;
using UserInterface.Config;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Store
{
    public class StoreItemBadge : ContainerControl
    {
        [FastAccess]
        private NineSliceSprite _bg;
        public NineSliceSprite Bg => _bg;

        [FastAccess]
        private TextBase _label;
        public TextBase Label => _label;

        [FastAccess]
        private float _width;
        [FastAccess]
        private float _height;
        [FastAccess]
        private string _bgPath;
        [FastAccess]
        private string _text;
        [FastAccess]
        private int _fontSize;
        [FastAccess]
        private int _bigFontSize;
        [FastAccess]
        private int _textMargin;
        [FastAccess]
        private uint _textColor;

        /// <summary>
        /// Arguments are only copied here. Init reads them from the fields, so every field must be
        /// assigned before the call at the end.
        /// </summary>
        public StoreItemBadge(float width, float height, string bgPath, string text, uint textColor, int fontSize, int textMargin, int bigFontSize)
        {
            _width = width;
            _height = height;
            _bgPath = bgPath;
            _text = text;
            _fontSize = fontSize;
            _textMargin = textMargin;
            _textColor = textColor;
            _bigFontSize = bigFontSize;
            Init();
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            _bg = new NineSliceSprite(_bgPath, _width, _height, 0, 0, 0, 0);
            AddChild(_bg);

            _label = new TextBase();
            // The label's width leaves the margin free on both sides. For example, width 200 and
            // margin 10 give a 180-wide label placed at X 10.
            _label.Width = AnchorBounds.Width - _textMargin * 2;
            _label.X = _textMargin;
            _label.Height = AnchorBounds.Height;
            _label.FontSize = _fontSize;
            // The negative Y offset and negative leading shift the text upward and pull its lines
            // closer together inside the badge.
            _label.Y = -8;
            _label.Leading = -12;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = _textColor;
            _label.AntiSpillType = AntiSpillType.None;
            _label.Align = TextFormatAlign.CENTER;
            _label.VAlign = TextFormatVAlign.MIDDLE;
            _label.Multiline = true;
            AddChild(_label);
            // The style sheet, built from the big font size, is attached before the text is
            // assigned, so the text is applied with the sheet already in place.
            _label.StyleSheet = TextColors.GetIAPBadgeStyleSheet(_bigFontSize);
            _label.Text = _text;
        }
    }
}
