/*
 * Draws a trophy icon followed by an xp/max label, above a horizontal gauge with a handle marking
 * the filled end. The constructor only records sizes. Init builds every child on the first add to
 * stage, and Refresh and AlignAssets both use those children, so XP and SetContent must only be
 * used once the control is on stage. Refresh sets the text, sets the gauge width from the fill
 * ratio and places the handle. It then calls AlignAssets to recenter the icon and label group and
 * to position the bars.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Aspects;
using UserInterface.Utilities;


namespace UserInterface.Menus.EventMenu
{
    public class TrophyProgBar : ContainerControl
    {
        private int _xp;
        private int _xpMax;
        private BitmapBase _trophyIco;
        private TextBase _progValue;
        private BitmapBase _handle;
        private NineSliceSprite _gaugeBg;
        private NineSliceSprite _gauge;

        /// <summary>
        /// Layout sizes from the constructor, read in Init: width and height form AnchorBounds,
        /// barwidth and barheight size both gauge sprites, and handleScale scales the handle.
        /// </summary>
        private float _width;
        private float _height;
        private float _barwidth;
        private float _barheight;
        private float _handleScale;

        public int XP
        {
            get
            {
                return _xp;
            }
            set
            {
                _xp = value;
                Refresh();
            }
        }

        public TrophyProgBar(float width = 450, float height = 125, float barwidth = 390, float barheight = 15, float handleScale = 0.7f)
        {
            _width = width;
            _height = height;
            _barwidth = barwidth;
            _barheight = barheight;
            _handleScale = handleScale;
            this.AddedToStage += new EventHandler(this.Init);
        }

        public void SetContent (int xp, int xpMax)
        {
            _xp = xp;
            _xpMax = xpMax;
            Refresh();
        }

        private void Refresh()
        {
            // Fill fraction; for example, xp 50 of 200 with a 390 wide background gives p 0.25 and
            // a gauge 97.5 wide.
            var p = (float)_xp / _xpMax;
            _progValue.Text = String.Format("{0}/{1}", _xp, _xpMax);
            if (p != 0)
            {
                _gauge.Visible = true;
                _gauge.Width = p * _gaugeBg.Width;
                // Centers the handle on the gauge's right end, using the background X set by the
                // last AlignAssets.
                _handle.X = _gaugeBg.X + _gauge.Width - _handle.Width * 0.5f;
            } 
            else
            {
                // At zero the gauge is hidden and reset to width 1 rather than 0, and the handle
                // sits centered on the bar's start.
                _gauge.Visible = false;
                _gauge.Width = 1;
                _handle.X = _gaugeBg.X - _handle.Width * 0.5f; 
            }
            // Realign because the label's text width may have changed.
            AlignAssets();
        }

        private void Init(object sender, EventArgs e)
        {
            this.AnchorBounds = new Rectangle(0, 0, _width, _height);

            _trophyIco = new BitmapBase();
            _trophyIco.Img = Assets.tle.img_trophy_gold;
            _trophyIco.Width = 75;

            // Copying ScaleX after setting Width keeps the icon's aspect ratio.
            _trophyIco.ScaleY = _trophyIco.ScaleX; 
            AddChild(_trophyIco);

            _progValue = new TextBase();
            _progValue.Name = "_nextRewardLabel";
            _progValue.FontSize = 83;
            _progValue.Width = AnchorBounds.Width;
            _progValue.TextColor = 0xFFFFFF;
            _progValue.FontName = "rajdhani_semibold";
            _progValue.Align = TextFormatAlign.LEFT;
            _progValue.VAlign = TextFormatVAlign.MIDDLE;
            _progValue.MouseEnabled = false;
            _progValue.Text = "872/999";
            AddChild(_progValue);

            //apply glow filter

            Color32.TryParseHex("e59e4e", out Color32 c);
            GlowFilter gf = new GlowFilter(c, 6, 6, 2, false);
            gf.Strength = 3;
            gf.BlurX = 5;
            gf.BlurY = 5;
            _progValue.Filters = new Filter[] { gf };

            _gaugeBg = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_small, _barwidth, _barheight, 0, 15, 0, 15);
            AddChild(_gaugeBg);

            // Same image and size as the background, and added after it so it draws on top; it is
            // then tinted so the filled part stands out.
            _gauge = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_small, _barwidth, _barheight, 0, 15, 0, 15);
            AddChild(_gauge);

            UserInterface.Utilities.Colorize.Tint(_gauge, 0xFF8F10u, 1f);

            _handle = new BitmapBase();
            _handle.Img = Assets.tle.img_gauge_reper;
            _handle.ScaleX = _handle.ScaleY = _handleScale;
            // Added last so the handle draws above both bars.
            AddChild(_handle);

            AlignAssets();
        }

        private void AlignAssets()
        {
            // Icon, a gap of 10 and the text are centered as one group: with a 450 wide anchor, a
            // 75 wide icon and 115 wide text, the total is 200, the icon X is 125 and the text X
            // is 210.
            var totalWidth = _trophyIco.Width + 10 + _progValue.TextWidth;
            _trophyIco.X = AnchorBounds.X + AnchorBounds.Width * 0.5f - totalWidth * 0.5f;
            // Text Y is the icon's vertical middle, which matches the label's middle vertical
            // alignment.
            _progValue.Y = _trophyIco.Y + _trophyIco.Height * 0.5f;
            _progValue.X = _trophyIco.X + _trophyIco.Width + 10;

            // Both bars are centered and placed 10 above the bottom: with the defaults and a 15
            // high bar, X is (450-390)/2 = 30 and Y is 125-15-10 = 100.
            _gauge.X = _gaugeBg.X = AnchorBounds.Width * 0.5f - _gaugeBg.Width * 0.5f;
            _gauge.Y = _gaugeBg.Y = AnchorBounds.Height - _gaugeBg.Height - 10;
            _handle.Y = _gauge.Y + _gauge.Height * 0.5f - _handle.Height * 0.5f;
        }
    }
}
