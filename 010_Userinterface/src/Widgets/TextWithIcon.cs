/*
 * Lays out a single-line text field and a bitmap icon side by side inside the control's
 * AnchorBounds, aligned left, right or centred with the icon before or after the text. Every
 * change that can alter a size ends in UpdateVisuals, which measures the first text line, shrinks
 * the field to it, places the icon vertically and then positions both children through one of the
 * two Align helpers. Colour, glow and filter changes restyle the text without relayout. The
 * IFastAccess members and GetTextWithIconFastToken expose the same fields and properties by
 * numeric token, handing unknown ones up to Control.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Controls;
using Ixtarex.Util;
using UserInterface.Config;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Widgets
{
    class TextWithIcon : Control, IFastAccess
    {
        /// <summary>
        /// Both constructors create these two children and add them; the layout code assumes
        /// neither is null.
        /// </summary>
        private Textfield _text;
        private BitmapBase _icon;
        /// <summary>
        /// Horizontal gap between icon and text, used by every case of both Align helpers.
        /// </summary>
        private float _spacing;
        private TextFormatAlign _align;
        private TextFormatVAlign _vAlign;
        private Constants.TextFilters _textFilter = Constants.TextFilters.none;
        /// <summary>
        /// The parameterless constructor sets this true, while the parameterized one defaults it to
        /// false.
        /// </summary>
        private bool _iconBeforeText;
        private string _iconPath = "";
        /// <summary>
        /// Width the icon is scaled to by SetIcon and IconSize; its height follows through ScaleY =
        /// ScaleX.
        /// </summary>
        private float _iconSize = 0f;
        /// <summary>
        /// These backing fields hold the last value given to the matching property. SetText,
        /// SetTextColor or direct changes through Label do not write them, so a getter can differ
        /// from what is shown.
        /// </summary>
        private string _textString = "";
        private uint _textColor = 0;
        private Color32 _textColor32;
        private float _textWidth = 100;
        private float _texHeight = 50;
        private int _textFontSize = 50;
        /// <summary>
        /// Lazily built by GetTextWithIconFastToken and shared by all instances. The numbers it holds must
        /// match the case labels in SetFastValue and GetFastValue.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Builds a 300 by 50 widget with white text reading "Text" at font size 25 and a timer
        /// icon before it, centred both ways, then lays it out once.
        /// </summary>
        public TextWithIcon()
        {
            // set default params

            _spacing = 5;
            _align = TextFormatAlign.Center;
            _vAlign = TextFormatVAlign.Middle;
            _iconBeforeText = true;
            _iconSize = 35;


            // AnchorBounds is the box that UpdateVisuals and the Align helpers measure against
            // when centring or right-aligning.
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 300, 50);

            // construct components

            _text = new Textfield();
            _text.Height = 50;
            _text.FontSize = 25;
            _text.FontName = "rajdhani_semibold";
            _text.TextColor = 0xFFFFFF;
            _text.Multiline = false;
            _text.AntiSpillType = AntiSpillType.None;
            _text.Align = TextFormatAlign.Center;
            _text.VAlign = TextFormatVAlign.Middle;
            _text.Name = "Text";
            _text.Text = "Text";
            AddChild(_text);

            // The icon starts 40 wide here rather than _iconSize; SetIcon and IconSize reapply
            // _iconSize later.
            _icon = new BitmapBase(Assets.common.icn_timer, false, 50, 50);

            _icon.Name = "Icon";
            _icon.Width = 40;
            // Copying ScaleX into ScaleY keeps the icon's aspect ratio after its width was set.
            _icon.ScaleY = _icon.ScaleX;
            AddChild(_icon);

            // construct visual result

            UpdateVisuals();
        }

        /// <summary>
        /// The bounds width and height give the alignment area, and the height is also the text
        /// field's height. The text starts empty and the icon is loaded from the given path.
        /// </summary>
        public TextWithIcon(float width, float height, string font, int fontSize, string icon, float iconSize = 35, float spacing = 5, TextFormatAlign align = TextFormatAlign.Center, TextFormatVAlign vAlign = TextFormatVAlign.Middle, bool iconBeforeText = false)
        {
            // set params

            _spacing = spacing;
            _align = align;
            _vAlign = vAlign;
            _iconBeforeText = iconBeforeText;
            _iconSize = iconSize;


            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, width, height);

            // construct components

            _text = new Textfield();
            _text.Height = height;
            _text.FontSize = fontSize;
            _text.FontName = font;
            _text.TextColor = 0xFFFFFF;
            _text.Multiline = false;
            _text.AntiSpillType = AntiSpillType.None;
            _text.Align = align;
            _text.VAlign = vAlign;
            _text.Text = "";
            AddChild(_text);

            _icon = new BitmapBase(icon, false, 50, 50);
            _icon.Width = iconSize;
            _icon.ScaleY = _icon.ScaleX;
            AddChild(_icon);

            // construct visual result

            UpdateVisuals();
        }

        /// <summary>
        /// Reapplies the _iconSize width and proportional height to the new image, then relayouts,
        /// since the icon's width and height feed both positioning passes. _iconPath is not updated
        /// here.
        /// </summary>
        public void SetIcon(string iconPath)
        {
            _icon.Img = iconPath;
            _icon.Width = _iconSize;
            _icon.ScaleY = _icon.ScaleX;
            UpdateVisuals();
        }

        /// <summary>
        /// Replaces the whole filter list with one filter; _textFilter is left as it was, so
        /// TextFilter still returns the earlier preset.
        /// </summary>
        public void SetGlow(GlowFilter filter)
        {
            _text.Filters = new Filter[] { filter };
        }

        public void SetTextColor(uint textColor)
        {
            _text.TextColor = textColor;
        }

        public void SetIconColor(uint color)
        {
            Colorize.Tint(_icon, color);
        }

        /// <summary>
        /// The field is first widened (2000 by default) so the text has room on one line before it
        /// is measured; UpdateVisuals then sets the width to the measured line width plus 10.
        /// _textString is not written.
        /// </summary>
        public void SetText(string text, float width = 2000)
        {
            _text.Width = width;
            _text.Text = text;
            UpdateVisuals();
        }

        /// <summary>
        /// Reruns layout without changing a setting, for when something UpdateVisuals reads, such
        /// as AnchorBounds, changes outside these setters.
        /// </summary>
        public void UpdateAlignment()
        {
            UpdateVisuals();
        }

        /// <summary>
        /// The setter only swaps the reference: the new object is not added as a child, the old one
        /// is not removed, and no relayout runs.
        /// </summary>
        public BitmapBase Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        /// <summary>
        /// Same as Icon: the reference is replaced with no child change and no relayout.
        /// </summary>
        public Textfield Label
        {
            get { return _text; }
            set { _text = value; }
        }

        public Constants.TextFilters TextFilter
        {
            get
            {
                return _textFilter;
            }

            set
            {
                _textFilter = value;

                // Each preset maps to a filter list from TextColors; any value not listed falls
                // back to TextColors.None, the same as none.
                switch (_textFilter)
                {
                    case Constants.TextFilters.none:
                        _text.Filters = TextColors.None;
                        break;
                    case Constants.TextFilters.BasicShadow:
                        _text.Filters = TextColors.BasicShadow;
                        break;
                    case Constants.TextFilters.LightBlueShadow:
                        _text.Filters = TextColors.LightBlueShadow;
                        break;
                    case Constants.TextFilters.LightRedShadow:
                        _text.Filters = TextColors.LightRedShadow;
                        break;
                    case Constants.TextFilters.YellowShadow:
                        _text.Filters = TextColors.YellowShadow;
                        break;
                    case Constants.TextFilters.LightYellowShadow:
                        _text.Filters = TextColors.LightYellowShadow;
                        break;
                    case Constants.TextFilters.BlueShadow:
                        _text.Filters = TextColors.BlueShadow;
                        break;
                    case Constants.TextFilters.RedShadow:
                        _text.Filters = TextColors.RedShadow;
                        break;
                    case Constants.TextFilters.LightGreenShadow:
                        _text.Filters = TextColors.LightGreenShadow;
                        break;
                    case Constants.TextFilters.GreenShadow:
                        _text.Filters = TextColors.GreenShadow;
                        break;
                    default:
                        _text.Filters = TextColors.None;
                        break;
                }
            }
        }

        /// <summary>
        /// Category, from System.ComponentModel, groups this property under "Properties" in a
        /// property grid.
        /// </summary>
        [FileName("IconPath", "*.png;*.tga")]
        [Category("Properties")]
        public string IconPath
        {
            get
            {
                return _iconPath;
            }

            set
            {
                _iconPath = value;
                SetIcon(_iconPath);
            }
        }

        public float IconSize
        {
            get
            {
                return _iconSize;
            }

            set
            {
                // Width first, then ScaleY from ScaleX, so the icon's height is final before
                // UpdateVisuals reads it.
                _iconSize = value;
                _icon.Width = _iconSize;
                _icon.ScaleY = _icon.ScaleX;
                UpdateVisuals();
            }
        }
    
        public string Text
        {
            get
            {
                return _textString;
            }

            set
            {
                _textString = value;
                // Goes through SetText with its default width of 2000.
                SetText(_textString);
            }
        }

        public uint TextColor
        {
            get
            {
                return _textColor;
            }

            set
            {
                _textColor = value;
                // Colour only; layout is unchanged.
                SetTextColor(_textColor);
            }
        }

        public float TextWidth
        {
            get
            {
                return _textWidth;
            }

            set
            {
                _textWidth = value;
                // UpdateVisuals then replaces this width with the measured line width plus 10.
                _text.Width = _textWidth;
                UpdateVisuals();
            }
        }

        public float TextHeight
        {
            get
            {
                return _texHeight;
            }

            set
            {
                _texHeight = value;
                _text.Height = _texHeight;
                UpdateVisuals();
            }
        }

        public int TexttFontSize
        {
            get
            {
                return _textFontSize;
            }

            set
            {
                _textFontSize = value;
                _text.FontSize = _textFontSize;
                _text.Width = 2000;
                UpdateVisuals();
            }
        }

        public Color32 TextColor32
        {
            get
            {
                return _textColor32;
            }

            set
            {
                _textColor32 = value;
                // Stored separately from TextColor; neither setter updates the other's backing
                // field.
                _text.TextColor32 = _textColor32;
            }
        }
        
        private void UpdateVisuals()
        {
            Ixtarex.Engine.UI.Flash.Text.TextLineMetrics metrics = _text.GetLineMetrics(0);

            // The 10 adds padding. Every Align case reads this new _text.Width, so it has to be
            // set before them.
            _text.Width = metrics.Width + 10;

            // Vertical shift of the icon relative to the text line. Example: ascent 20, line
            // height 26, icon height 35, line Y 2 gives 20 - 26 + (26 - 35) / 2 + 2 = -8.5.
            float offset = metrics.Ascent - metrics.Height + (metrics.Height - _icon.Height) / 2 + metrics.Y;

            if (_vAlign == TextFormatVAlign.Middle)
            {
                // Centres the icon in the bounds, ignoring text metrics: bounds 50 high and icon
                // 35 give Y = 7.5.
                _icon.Y = (AnchorBounds.Height - _icon.Height) / 2;
            }
            else if (_vAlign == TextFormatVAlign.Bottom)
            {
                // Example: bounds 50, line height 26 and offset -8.5 give Y = 50 - 26 - 8.5 =
                // 15.5.
                _icon.Y = AnchorBounds.Height - metrics.Height + offset;
            }
            else if (_vAlign == TextFormatVAlign.Top)
            {
                // Any other vAlign value leaves the icon's Y unchanged. The text field's Y is
                // never set here, so its vertical placement rests on its own height and VAlign.
                _icon.Y = offset;
            }

            if (_iconBeforeText)
            {
                AlignIconBeforeText();
            }
            else
            {
                AlignIconAfterText();
            }
        }

        private void AlignIconBeforeText()
        {
            // Any _align value other than these three leaves both X positions unchanged.
            switch (_align)
            {
                case TextFormatAlign.Left:
                    _icon.X = 0;
                    _text.X = _icon.Width + _spacing;
                    break;
                // If text plus spacing plus icon is wider than the bounds, the icon's X goes
                // negative.
                case TextFormatAlign.Right:
                    _text.X = AnchorBounds.Width - _text.Width;
                    _icon.X = _text.X - _icon.Width - _spacing;
                    break;
                // Example: bounds 300, text 100, spacing 5, icon 35 give a total of 140, icon X =
                // 80 and text X = 120.
                case TextFormatAlign.Center:
                    float totalWidth = _text.Width + _spacing + _icon.Width;
                    _icon.X = (AnchorBounds.Width - totalWidth) / 2;
                    _text.X = _icon.X + _icon.Width + _spacing;
                    break;
            }
        }

        /// <summary>
        /// Mirror of AlignIconBeforeText with text and icon swapped.
        /// </summary>
        private void AlignIconAfterText()
        {
            switch (_align)
            {
                case TextFormatAlign.Left:
                    _text.X = 0;
                    _icon.X = _text.Width + _spacing;
                    break;
                case TextFormatAlign.Right:
                    // Icon flush with the right edge, text placed to its left.
                    _icon.X = AnchorBounds.Width - _icon.Width;
                    _text.X = _icon.X - _text.Width - _spacing;
                    break;
                // Example: bounds 300, text 100, spacing 5, icon 35 give text X = 80 and icon X =
                // 80 + 100 + 5 = 185.
                case TextFormatAlign.Center:
                    float totalWidth = _text.Width + _spacing + _icon.Width;
                    _text.X = (AnchorBounds.Width - totalWidth) / 2;
                    _icon.X = _text.X + _text.Width + _spacing;
                    break;
            }
        }

        /// <summary>
        /// Tokens 1–15 write backing fields with no side effects: no filter applied, no image
        /// loaded, no relayout. Tokens 16–26 go through the properties, so their setters run. The
        /// value must be boxed as exactly the cast type, because unboxing, for example, a boxed int
        /// as float throws InvalidCastException.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // The level counts how many class steps up the token belongs, matching the level + 1
            // that GetTextWithIconFastToken uses when it falls through to Control.
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
            {
                switch (token)
                {
                    case 1:
                        _text = (Textfield)value;
                        break;
                    case 2:
                        _icon = (BitmapBase)value;
                        break;
                    case 3:
                        _spacing = (float)value;
                        break;
                    case 4:
                        _align = (TextFormatAlign)value;
                        break;
                    case 5:
                        _vAlign = (TextFormatVAlign)value;
                        break;
                    case 6:
                        _iconBeforeText = (bool)value;
                        break;
                    case 7:
                        // Only stores the enum; unlike token 18, _text.Filters is not touched.
                        _textFilter = (Constants.TextFilters)value;
                        break;
                    case 8:
                        _iconPath = (string)value;
                        break;
                    case 9:
                        _iconSize = (float)value;
                        break;
                    case 10:
                        _textString = (string)value;
                        break;
                    case 11:
                        _textColor = (uint)value;
                        break;
                    case 12:
                        _textWidth = (float)value;
                        break;
                    case 13:
                        _texHeight = (float)value;
                        break;
                    case 14:
                        _textFontSize = (int)value;
                        break;
                    case 15:
                        _textColor32 = (Color32)value;
                        break;
                    case 16:
                        Icon = (UserInterface.Controls.BitmapBase)value;
                        break;
                    case 17:
                        Label = (Ixtarex.Engine.UI.Flash.Text.Textfield)value;
                        break;
                    case 18:
                        TextFilter = (UserInterface.Config.Constants.TextFilters)value;
                        break;
                    case 19:
                        IconPath = (string)value;
                        break;
                    case 20:
                        IconSize = (float)value;
                        break;
                    case 21:
                        Text = (string)value;
                        break;
                    case 22:
                        TextColor = (uint)value;
                        break;
                    case 23:
                        TextWidth = (float)value;
                        break;
                    case 24:
                        TextHeight = (float)value;
                        break;
                    case 25:
                        TexttFontSize = (int)value;
                        break;
                    case 26:
                        TextColor32 = (Ixtarex.Engine.Color32)value;
                        break;
                    default:
                        // A token that is unknown at level 0 throws rather than being ignored.
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Mirrors SetFastValue. Value-type members come back boxed, and a field token and its
        /// property token return the same value wherever the getter just returns the field.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1:
                        return _text;
                    case 2:
                        return _icon;
                    case 3:
                        return _spacing;
                    case 4:
                        return _align;
                    case 5:
                        return _vAlign;
                    case 6:
                        return _iconBeforeText;
                    case 7:
                        return _textFilter;
                    case 8:
                        return _iconPath;
                    case 9:
                        return _iconSize;
                    case 10:
                        return _textString;
                    case 11:
                        return _textColor;
                    case 12:
                        return _textWidth;
                    case 13:
                        return _texHeight;
                    case 14:
                        return _textFontSize;
                    case 15:
                        return _textColor32;
                    case 16:
                        return Icon;
                    case 17:
                        return Label;
                    case 18:
                        return TextFilter;
                    case 19:
                        return IconPath;
                    case 20:
                        return IconSize;
                    case 21:
                        return Text;
                    case 22:
                        return TextColor;
                    case 23:
                        return TextWidth;
                    case 24:
                        return TextHeight;
                    case 25:
                        return TexttFontSize;
                    case 26:
                        return TextColor32;
                    default:
                        throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Synchronized on a static method locks the type, so two threads cannot both build the map
        /// at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetTextWithIconFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // Keys pair the assembly-qualified type name with a member name; fields get 1–15
                // and properties 16–26.
                __FastAccessMap = new Dictionary<FastTokenKey, int>
                {
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_text"), 1 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_icon"), 2 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_spacing"), 3 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_align"), 4 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_vAlign"), 5 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_iconBeforeText"), 6 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textFilter"), 7 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_iconPath"), 8 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_iconSize"), 9 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textString"), 10 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textColor"), 11 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textWidth"), 12 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_texHeight"), 13 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textFontSize"), 14 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","_textColor32"), 15 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","Icon"), 16 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","Label"), 17 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TextFilter"), 18 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","IconPath"), 19 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","IconSize"), 20 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","Text"), 21 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TextColor"), 22 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TextWidth"), 23 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TextHeight"), 24 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TexttFontSize"), 25 },
                    { new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.TextWithIcon","TextColor32"), 26 },
                };
            }
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out int result))
                return Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            // Packs the level into the top bits above a 24-bit token. Example: _spacing found at
            // level 2 gives 3 | (2 << 24) = 33554435.
            return result | (level << 24);
        }
    }
}
