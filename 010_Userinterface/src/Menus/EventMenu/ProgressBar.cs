/*
 * Wraps a LabeledProgressBar whose look comes from editable properties for image paths, sizes,
 * borders, label and font. Every setter stores its value and calls RefreshProgressBar, which
 * discards the current bar and builds a new one from all stored fields, so the child matches the
 * latest settings. The new bar keeps the old one's X and Y, so a position set on Bar survives
 * rebuilds.
 */
namespace UserInterface.Menus.EventMenu
{
    using Assets;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Geom;
    using System.ComponentModel;
    using UserInterface.Widgets;
    using Ixtarex.Util;

    public class ProgressBar : ContainerControl
    {
        /// <summary>
        /// Defaults for any property not yet set; they take effect only when some setter triggers a
        /// rebuild.
        /// </summary>
        private string _backgroundPath = "Menus/assets/png/" + common.progression_bar_blueprin_bg;
        private string _fillPath = "Menus/assets/png/" + common.progression_bar_blueprint;
        private Rectangle _backgroundSize = new Rectangle(0f, 0f, 415f, 80f);
        private Rectangle _fillSize = new Rectangle(0f, 0f, 386f, 46f);
        private Borders _backgroundBorders = new Borders(15f, 27f, 15f, 27f);
        private Borders _fillBorders = new Borders(0f, 15f, 0f, 15f);
        private bool _isLabeled = true;
        private int _fontSize = 25;
        private string _fontName = "rajdhani_semibold";
        private uint _textColor = 0xffffff;
        /// <summary>
        /// Public child that is replaced, not updated, on each refresh, so references held
        /// elsewhere go stale after any property set. Nothing here creates it other than
        /// RefreshProgressBar.
        /// </summary>
        public LabeledProgressBar Bar;

        [FileName("BackgroundPath", "*.png;*.tga"), Category("Properties")]
        public string BackgroundPath
        {
            get
            {
                return this._backgroundPath;
            }
            set
            {
                this._backgroundPath = value;
                // Rebuilds even when the value is unchanged; setting several properties in a row
                // builds one bar per set, and only the last stays attached.
                this.RefreshProgressBar();
            }
        }

        [FileName("FillPath", "*.png;*.tga"), Category("Properties")]
        public string FillPath
        {
            get
            {
                return this._fillPath;
            }
            set
            {
                this._fillPath = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public Rectangle BackgroundSize
        {
            get
            {
                return this._backgroundSize;
            }
            set
            {
                this._backgroundSize = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public Rectangle FillSize
        {
            get
            {
                return this._fillSize;
            }
            set
            {
                this._fillSize = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public Borders BackgroundBorders
        {
            get
            {
                return this._backgroundBorders;
            }
            set
            {
                this._backgroundBorders = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public Borders FillBorders
        {
            get
            {
                return this._fillBorders;
            }
            set
            {
                this._fillBorders = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public bool IsLabeled
        {
            get
            {
                return this._isLabeled;
            }
            set
            {
                this._isLabeled = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public int FontSize
        {
            get
            {
                return this._fontSize;
            }
            set
            {
                this._fontSize = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public string FontName
        {
            get
            {
                return this._fontName;
            }
            set
            {
                this._fontName = value;
                this.RefreshProgressBar();
            }
        }

        [Category("Properties")]
        public uint TextColor
        {
            get
            {
                return this._textColor;
            }
            set
            {
                this._textColor = value;
                this.RefreshProgressBar();
            }
        }

        /// <summary>
        /// Order matters: read the old position, detach the old bar, then create, place and attach
        /// the new one, so the container never holds two bars.
        /// </summary>
        private void RefreshProgressBar()
        {
            float x = 0f;
            float y = 0f;
            // On the first refresh there is no bar yet, so the new one starts at (0, 0).
            if (this.Bar != null)
            {
                x = this.Bar.X;
                y = this.Bar.Y;
                base.RemoveChild(this.Bar);
            }
            // Passes every stored field, so a bar built after one property change still carries
            // all earlier changes; the last two arguments are fixed here.
            this.Bar = new LabeledProgressBar(_backgroundPath, _fillPath, _backgroundSize, _fillSize, _backgroundBorders, _fillBorders, _isLabeled, _fontSize, _fontName, _textColor, false, "");
            this.Bar.X = x;
            this.Bar.Y = y;
            base.AddChild(this.Bar);
        }
    }
}
