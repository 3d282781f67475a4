/*
 * Drives a text separator laid out from a UI template: a label with a line on each side, all three
 * fetched by child name. Setting the label's text, string ID, font family or font size recomputes
 * the line sizes, so that the text width, a fixed margin and the two lines fill the anchor height.
 * One colour setter tints the label and both lines at once.
 */
using System;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine;
using Ixtarex.Util;
using UserInterface.Config;
using UserInterface.Controls;
using Ixtarex.Aspects;

namespace UserInterface.Menus.Store
{
    [UIAsset("Menus/UITemplates/hc_shop/components/TextAndLineSeparator.ui")]
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\Store\\TextSeparatorView.cs", "", 13)]
    internal class TextSeparatorView : ContainerControl
	{
        /// <summary>
        /// This is the total space kept around the label text when the line sizes are worked out.
        /// </summary>
        private const float _margins = 48;

        /// <summary>
        /// Each access looks the child up by name again. The as cast yields null when the child is
        /// missing or of another type.
        /// </summary>
        protected TextBase _promoLabel => GetChildByName("Label") as TextBase;
        protected RectangleSprite _topLine => GetChildByName("LineTop") as RectangleSprite;
        protected RectangleSprite _bottomLine => GetChildByName("LineBottom") as RectangleSprite;

        public Color32 ViewColor32
        {
            set
            {
                // The new colour is applied only when none of the label, top line or bottom line
                // already has it. If any one of them matches, all three are left unchanged.
                if (!_promoLabel.TextColor32.Equals(value) && !_topLine.FillColor.Equals(value) && !_bottomLine.FillColor.Equals(value))
                {
                    _promoLabel.TextColor32 = value;
                    _topLine.FillColor = _bottomLine.FillColor = value;
                }
            }
            get { return _promoLabel.TextColor32; }
        }

        public string StringID
        {
            set
            {
                _promoLabel.StringID = value;
                UpdateLineSize();
            }
            get { return _promoLabel.StringID; }
        }
        public string Text
        {
            set
            {
                if (_promoLabel != null) _promoLabel.Text = value;
                UpdateLineSize();
            }
            get { return _promoLabel.Text; }
        }
        public Config.Constants.GreaseFont FontFamily
        {
            set
            {
                if (_promoLabel != null) _promoLabel.FontFamily = value;
                UpdateLineSize();
            } 
            get { return _promoLabel.FontFamily; }
        }

        public int FontSize
        {
            set 
            { 
                if(_promoLabel!=null)_promoLabel.FontSize = value;
                UpdateLineSize();
            }
            get { return _promoLabel.FontSize; }
        }

        private void UpdateLineSize()
        {
            // Nothing is resized until all three template children resolve.
            if (_topLine != null && _bottomLine != null && _promoLabel != null)
            {
                // Each line gets half of what remains after the text width and margin. For
                // example, an anchor height of 400 and a text width of 104 give (400 - 152) / 2 =
                // 124 for each line.
                _bottomLine.Height = _topLine.Height = (AnchorBounds.Height - (_promoLabel.TextWidth + _margins)) / 2;
            }
        }
	}
}
