/*
 * Builds a fixed-size box with a tinted nine-slice background, a header label 45 high across the
 * full width, and a large value label below it. The value label is inset by _textMargin on each
 * side. The constructors store the size and font sizes and then call Init, which creates and lays
 * out the three children from those values. The public setters change text, colour, filters and
 * heights after construction. The IFastAccess members expose the eight instance fields by token in
 * the same way as the other component.
 */
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;

using UserInterface.Config;
using UserInterface.Controls;
using Game.Utils;
using UserInterface.Utilities;

namespace UserInterface.Components.Generic
{
    public class RecommendedPrBox : ContainerControl, IFastAccess
    {
        private NineSliceSprite _bg;
        private TextBase _recommendedLabel;
        private TextBase _prLabel;
        
        /// <summary>
        /// Box size copied into AnchorBounds by Init; all children are sized from that.
        /// </summary>
        private float _width;
        private float _height;
        
        private int _titleFontSize;
        private int _prFontSize;

        /// <summary>
        /// Horizontal inset on each side of the value label. With width 330, the label is 330 - 80
        /// = 250 wide and placed at X 40.
        /// </summary>
        private float _textMargin = 40f;
        /// <summary>
        /// Height of the header label and the Y where the value label starts; it is a constant, so
        /// it has no fast-access token.
        /// </summary>
        private const float _headerHeight = 45f;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        

        /// <summary>
        /// Defaults to a 330 by 90 box with font sizes 30 and 60. The other constructor's optional
        /// value default is 70.
        /// </summary>
        public RecommendedPrBox()
        {
            this._width = 330f;
            this._height = 90f;
            this._titleFontSize = 30;
            this._prFontSize = 60;
            this.Init();
        }
        
        public RecommendedPrBox(float width, float height, int titleFontSize = 30, int prFontSize = 70)
        {
            this._width = width;
            this._height = height;
            this._titleFontSize = titleFontSize;
            this._prFontSize = prFontSize;
            this.Init();
        }
        
        public void SetContent(int pr)
        {
            // Appends the localized "menu.PR" string after the locale-formatted number, separated
            // by one space.
            _prLabel.Text = LocStringExtensions.LocNumber(pr) + " " + LocStringExtensions.LocString("menu.PR", false);
        }
        
        /// <summary>
        /// The defaults equal the heights Init sets. Only heights change, so a different title
        /// height does not move the value label, which stays at Y 45.
        /// </summary>
        public void SetLabelsHeight(float titleHeight = 45f, float prHeight = 120f)
        {
            _recommendedLabel.Height = titleHeight;
            _prLabel.Height = prHeight;
        }
        
        public void SetBgColor(uint bgColor)
        {
            Colorize.Tint(_bg, bgColor, 1f);
        }
        
        /// <summary>
        /// Affects only the header label's text colour; the value label stays white.
        /// </summary>
        public void SetLabelColor(uint bgColor)
        {
            _recommendedLabel.TextColor = bgColor;
        }
        
        public void SetTitle(string title)
        {
            _recommendedLabel.Text = title;
        }
        
        public void SetLabelFilter(Filter[] filter)
        {
            // Clears the default BlueShadow before assigning the caller's filters.
            _prLabel.Filters = TextColors.None;
            _prLabel.Filters = filter;
        }
        
        private void Init()
        {
            // Init depends on _width and _height being set first, which both constructors do
            // before calling it.
            this.AnchorBounds = new Rectangle(0f, 0f, this._width, this._height);
            
            // The background is stretched to the box size and given a default tint that SetBgColor
            // can replace.
            this._bg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.racing.recommended_pr_box, AnchorBounds.Width, AnchorBounds.Height, 0f, 41f, 0f, 39f);
            this._bg.Name = "_bg";
            this.AddChild(this._bg);
            Colorize.Tint(this._bg, 0xEE2D50, 1f);
            
            _recommendedLabel = new TextBase();
            _recommendedLabel.Name = "_recommendedLabel";
            _recommendedLabel.Width = AnchorBounds.Width;
            _recommendedLabel.Height = _headerHeight;
            _recommendedLabel.FontSize = _titleFontSize;
            _recommendedLabel.FontName = "rajdhani_semibold";
            _recommendedLabel.TextColor = 0xFFFFFF;
            _recommendedLabel.Align = TextFormatAlign.CENTER;
            _recommendedLabel.VAlign = TextFormatVAlign.MIDDLE;
            _recommendedLabel.Text = LocStringExtensions.LocString("menu.CAREER_RECOMMENDED", false);
            AddChild(_recommendedLabel);

            _prLabel = new TextBase();
            _prLabel.Name = "_prLabel";
            // Narrower than the box by twice the margin so that centred text keeps clear of both
            // edges.
            _prLabel.Width = AnchorBounds.Width - _textMargin * 2f;
            _prLabel.Height = 120f;
            _prLabel.FontSize = _prFontSize;
            _prLabel.TextColor = 0xFFFFFF;
            _prLabel.Filters = TextColors.BlueShadow;
            _prLabel.Align = TextFormatAlign.CENTER;
            _prLabel.VAlign = TextFormatVAlign.MIDDLE;
            _prLabel.Text = "THIS IS TEST YES";
            
            AddChild(_prLabel);
            // Positioned after AddChild directly under the header and shifted right by one margin.
            _prLabel.Y = _headerHeight;
            _prLabel.X = _textMargin;
        }

        /// <summary>
        /// A nonzero level is passed to the base class with the level reduced by one; an unknown
        /// token throws.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
                case FastAccessTokens._bg: _bg = (NineSliceSprite)value; break;
                case FastAccessTokens._recommendedLabel: _recommendedLabel = (TextBase)value; break;
                case FastAccessTokens._prLabel: _prLabel = (TextBase)value; break;
                case FastAccessTokens._width: _width = (float)value; break;
                case FastAccessTokens._height: _height = (float)value; break;
                case FastAccessTokens._textMargin: _textMargin = (float)value; break;
                case FastAccessTokens._titleFontSize: _titleFontSize = (int)value; break;
                case FastAccessTokens._prFontSize: _prFontSize = (int)value; break;
                default: throw new FastAccessException(token);
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) { return base.GetFastValueAtLevel(token, level - 1); }
            switch (token)
            {
                case FastAccessTokens._bg: return _bg;
                case FastAccessTokens._recommendedLabel: return _recommendedLabel;
                case FastAccessTokens._prLabel: return _prLabel;
                case FastAccessTokens._width: return _width;
                case FastAccessTokens._height: return _height;
                case FastAccessTokens._textMargin: return _textMargin;
                case FastAccessTokens._titleFontSize: return _titleFontSize;
                case FastAccessTokens._prFontSize: return _prFontSize;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// The static lock keeps the lazily built map from being created twice.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(8)
            {
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_bg"), FastAccessTokens._bg},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_recommendedLabel"), FastAccessTokens._recommendedLabel},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_prLabel"), FastAccessTokens._prLabel},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_width"), FastAccessTokens._width},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_height"), FastAccessTokens._height},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_textMargin"), FastAccessTokens._textMargin},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_titleFontSize"), FastAccessTokens._titleFontSize},
                {new FastTokenKey("[UserInterface.dll]UserInterface.Components.Generic.RecommendedPrBox","_prFontSize"), FastAccessTokens._prFontSize}
            };
            int token;
            // A miss defers to ContainerControl at the next level. A hit packs the level above bit
            // 24, so _width (4) at level 1 gives 4 | (1 << 24) = 16777220.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token)) token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1); else token |= level << 24;
            return token;
        }

        /// <summary>
        /// Ids 1 to 8, matching the eight map entries and the switch cases in both accessors.
        /// </summary>
        private static class FastAccessTokens
        {
            public const int _bg = 1;
            public const int _recommendedLabel = 2;
            public const int _prLabel = 3;
            public const int _width = 4;
            public const int _height = 5;
            public const int _textMargin = 6;
            public const int _titleFontSize = 7;
            public const int _prFontSize = 8;
        }
    }
}
