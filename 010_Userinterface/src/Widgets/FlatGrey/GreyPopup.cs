/*
 * Builds a fixed-layout popup: a drop shadow, a gradient background, a content area below a
 * 100-unit top bar, and a top bar holding a left-aligned title and a close button. Both
 * constructors go through CreateWindow, which creates every child and assigns the public
 * properties. Resize then adjusts those same children in place, so it relies on CreateWindow
 * having run first. Children are added in back-to-front order, with the top bar last so it draws
 * over the content.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using TextField = Ixtarex.Engine.UI.Flash.Text.Textfield;

namespace UserInterface.Widgets.FlatGrey
{
    internal class GreyPopup : Control
    {
        #region Members

        public FancyButton closeButton { get; private set; }

        public ContainerControl content { get; private set; }

        public ContainerControl topBar { get; private set; }

        public TextField title { get; private set; }

        private NineSliceSprite _shadow;
        private DisplayObject _bg;
        /// <summary>
        /// Height of the top bar strip; the content area starts at this Y and loses this much
        /// height.
        /// </summary>
        private const float _topBarHeight = 100;
        private const float _defaultWidth = 1660;
        private const float _defaultHeight = 920;
        private const float _shadowDistance = 15;
        /// <summary>
        /// Inset of the title from the left edge and of the close button from the right and top
        /// edges.
        /// </summary>
        private const float _margins = 25;
    
        #endregion
        #region Functions

        public GreyPopup(String title)
        {
            CreateWindow(_defaultWidth, _defaultHeight, title);
        }
        
        public GreyPopup(float width, float height, String title)
        {
            CreateWindow(width, height, title);
        }

        public void SetTitle(string titleText)
        {
            title.Text = titleText;
        }

        /// <summary>
        /// Keeps the top bar at its current height and gives the content the rest, so for 1000 x
        /// 600 the content becomes 1000 x 500. Content Y is not touched and stays at the top bar
        /// height.
        /// </summary>
        public void Resize(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
            // The shadow stays 30 larger than the window; with its -15 offset it overhangs 15 on
            // every side.
            _shadow.Width = width + 30;
            _shadow.Height = height + 30;
    
            _bg.Width = width;
            _bg.Height = height;
    
            topBar.AnchorBounds = new Rectangle(0, 0, width, topBar.AnchorBounds.Height);
            content.AnchorBounds = new Rectangle(0, 0, width, height - topBar.AnchorBounds.Height);
    
            // Re-anchors the close button to the new right edge, using its own width rather than a
            // fixed size.
            closeButton.X = width - closeButton.AnchorBounds.Width - _margins;
            closeButton.Y = _margins;

            // Leaves the 25 margin on both sides of the title.
            title.Width = width - 50;
        }

        private void CreateWindow(float width, float height, String titleText)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);
    
            // Shadow
            _shadow = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_shadow, width + 30, height + 30, 30, 30, 30, 30);
            _shadow.X = -15;
            _shadow.Y = -15;
            _shadow.MouseEnabled = false;
            AddChild(_shadow);
    
            // Background
            _bg = new NineSliceSprite("Menus/assets/png/" + common.grey_gradient_vertical, width, height, 1, 1, 1, 1);
            AddChild(_bg);
    
            // Content
            content = new ContainerControl();
            // Content sits under the top bar: with the default 920 height it is 820 tall starting
            // at Y 100.
            content.AnchorBounds = new Rectangle(0, 0, width, height - _topBarHeight);
            content.Y = _topBarHeight;
            AddChild(content);
            
            // Top bar
            topBar = new ContainerControl();
            topBar.AnchorBounds = new Rectangle(0, 0, width, _topBarHeight);
            // Mouse input is disabled on the top bar container itself; the close button is still
            // added to it.
            topBar.MouseEnabled = false;
            AddChild(topBar);
            
            // Title text
            title = new TextField();
            title.X = _margins;
            title.Width = width - 50;
            title.Height = _topBarHeight;
            title.FontName = "rajdhani_semibold";
            title.VAlign = TextFormatVAlign.MIDDLE;
            title.Align = TextFormatAlign.LEFT;
            title.TextColor = 0xEAECF6;
            title.FontSize = 45;
            title.AntiSpillType = AntiSpillType.None;
            title.Text = titleText;
            title.MouseEnabled = false;
            topBar.AddChild(title);
            
            // The untinted bitmap is the button's first image and sets its size. The darkened copy
            // is passed for both of the next two image slots.
            var btn2 = new BitmapBase(common.btn_close_purple, false, 50, 50);
            var btn1 = new BitmapBase(common.btn_close_purple, false, 50, 50);
            Colorize.Tint(btn1, 0x000000, 20);
            closeButton = new FancyButton(btn2.Width, btn2.Height, btn2, btn1, btn1, 50);

            // For the default width and a 50-wide button this gives X = 1660 - 50 - 25 = 1585.
            closeButton.X = width - btn2.Width - _margins;
            closeButton.Y = _margins;
            
            topBar.AddChild(closeButton);

        }

        #endregion
    }
}
