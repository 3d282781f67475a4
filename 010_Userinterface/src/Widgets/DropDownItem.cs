/*
 * A single row of a drop-down list: a control sized from the class-wide width and height that
 * holds one centered, upper-cased text field. Either constructor builds that text field and adds
 * it as the only child, and the string constructor then fills it through SetContent. Disable and
 * Enable put a tint on the whole item and take it off again. The IFastAccess members expose the
 * text field as token 1 and pass any other token on to the base class.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;

namespace UserInterface.Widgets
{
    internal class DropDownItem : Control, IFastAccess
    {
        TextBase _text;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
        /// <summary>
        /// Shared by every item and read only while a constructor runs, so set them before building
        /// items. For example, width 300 and height 60 give bounds (0, 0, 300, 60) and a 300×60
        /// text field. Changing them later leaves existing items unchanged.
        /// </summary>
        public static float width { get; set; }
        public static float height { get; set; }

        public DropDownItem()
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            _text = new TextBase();
            _text.FontName = "SairaExtraCondensed-SemiBoldItalic";
            _text.TextColor = 0xEAECF6;
            _text.Align = TextFormatAlign.CENTER;
            _text.VAlign = TextFormatVAlign.MIDDLE;

            _text.FontSize = 40;
            _text.Width = width;
            _text.Height = height;
            _text.AntiSpillType = AntiSpillType.None;
            _text.IsUpperCase = true;
            _text.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
            _text.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER;
            _text.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(20,0,0,0);
            AddChild(_text);
        }

        public void Disable()
        {
            // Tints the item and all its children. Enable removes the tint by clearing the color
            // transform, not by restoring whatever transform was there before.
            UserInterface.Utilities.Colorize.Tint(this, 0xC9C9C9, 100);
        }

        public void Enable()
        {
            UserInterface.Utilities.Colorize.ClearColorTransform(this);
        }

        public DropDownItem(string text) 
        {
            // Builds the same text field as the parameterless constructor when none exists yet, so
            // SetContent below has a field to write to.
            if (_text == null)
            {
                AnchorBounds = new Rectangle(0, 0, width, height);
                _text = new TextBase();
                _text.FontName = "SairaExtraCondensed-SemiBoldItalic";
                _text.TextColor = 0xEAECF6;
                _text.Align = TextFormatAlign.CENTER;
                _text.VAlign = TextFormatVAlign.MIDDLE;

                _text.FontSize = 40;
                _text.Width = width;
                _text.Height = height;
                _text.AntiSpillType = AntiSpillType.None;
                _text.IsUpperCase = true;
                _text.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Parent;
                _text.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER;
                _text.Padding = new Ixtarex.Engine.UI.Flash.Geom.Borders(20, 0, 0, 0);
                AddChild(_text);
            }
            SetContent(text);
        }

        public void SetContent(string text)
        {
            // Only replaces the string. Font, size, alignment and the IsUpperCase setting stay as
            // the constructor set them.
            _text.Text = text;          
        }

        #region IFastAccess implementation

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level means the token belongs to an ancestor class, so the call goes up
            // with the level reduced by one. At level 0 only token 1 (_text) is known, and any
            // other token throws FastAccessException.
            if (level != 0)
                base.SetFastValueAtLevel(token, level - 1, value);
            else
                switch (token)
                {
                    case 1:
                        _text = (TextBase)value;
                        break;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            else
                switch (token)
                {
                    case 1:
                        return _text;
                    default:
                        throw (new FastAccessException(token));
                }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetDropDownItemFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Builds the name-to-token map on first use. Synchronized on a static method locks the
            // type, so simultaneous first calls create it only once. A hit returns the token with
            // the level in bits 24 and up: token 1 at level 2 gives 1 | 0x2000000 = 0x2000001. A
            // miss asks Control, with level + 1.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(1)
                {
                    [new FastTokenKey("[UserInterface.dll]UserInterface.Widgets.DropDownItem", "_text")] = 1
                };
            int value;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
                return Control.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                return value | (level << 24);
        }

        #endregion IFastAccess implementation
    }
}
