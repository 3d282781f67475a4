/*
 * Displays one centered, multi-line credits line at a fixed width. The constructor records the
 * width and then builds the label. SetContent later sets the text and sizes the entry's anchor
 * bounds to fit it, so entries can have different heights. Fast access tokens expose the label and
 * width fields.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Controls;

namespace UserInterface.Popups.Credits
{
    public class CreditsEntry : ContainerControl, IFastAccess
    {
        private TextBase _label;
        /// <summary>
        /// Width given to the constructor, used for both the label width and the anchor bounds.
        /// </summary>
        private float _width;
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        public CreditsEntry(float width)
        {
            // Must be set before Init runs, because Init sizes the label from this value.
            this._width = width;
            
            Init();
        }

        /// <summary>
        /// The height follows the rendered text, but an empty string gets a fixed height of 50 and
        /// acts as a blank gap. For example, width 900 and text "Art" give bounds 900 wide by the
        /// label's TextHeight. A null text is not equal to "", so it takes the TextHeight branch.
        /// </summary>
        public void SetContent(string text)
        {
            _label.Text = text;
            if (text != "")
            {
                AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, _label.TextHeight);
            }
            else
            {
                AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _width, 50);
            }
        }

        private void Init()
        {
            _label = new TextBase();
            _label.Width = _width;
            _label.FontName = "rajdhani_semibold";
            _label.TextColor = 0xB8F1FF;
            _label.FontSize = 40;
            // Multiline text at a fixed width lets long lines wrap, which is why SetContent reads
            // the height from TextHeight.
            _label.Multiline = true;
            _label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            _label.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Top;
            _label.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;

            AddChild(_label);
        }

        /// <summary>
        /// Token 1 is the label and token 2 the width, and a nonzero level goes to the base class
        /// with one less level. Writing _width here does not resize the existing label.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
            }
            else switch (token)
                {
                    case 1: _label = (TextBase)value; break;
                    case 2: _width = (float)value; break;
                    default: throw new FastAccessException(token);
                }
        }
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
                case 1: return _label;
                case 2: return _width;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Built lazily while holding the type lock. Known keys get the level in bits 24 and up,
        /// and any other key goes to ContainerControl at level + 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetCreditsEntryFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(2){[new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Credits.CreditsEntry",
                    "_label")] = 1, [new FastTokenKey("[UserInterface.dll]UserInterface.Popups.Credits.CreditsEntry",
                    "_width")] = 2};
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }
    }
}
