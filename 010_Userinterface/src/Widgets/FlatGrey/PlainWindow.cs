/*
 * Builds a resizable plain window made of a shadow, a tinted background, a content area and a top
 * bar whose height is set per instance. Each child is named, and the close button sits in the top
 * bar. Every constructor stores the size before CreateWindow builds the children. Setting
 * WindowWidth or WindowHeight stores the value and calls Resize with both stored dimensions, so
 * changing one keeps the other. Resize also writes back _width and _height, keeping the properties
 * in step when it is called directly.
 */
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Widgets.FlatGrey
{
    class PlainWindow : Control
    {
        #region Members

        public FancyButton closeButton { get; private set; }

        public ContainerControl content { get; private set; }

        public ContainerControl topBar { get; private set; }
        public float WindowWidth { 
            get => _width;
            set { _width = value;
                Resize(_width, _height); }
        }
        public float WindowHeight 
        { 
            get => _height;
            set { _height = value;
                Resize(_width, _height); }
        }

        private NineSliceSprite _shadow;
        private DisplayObject _bg;
        private float _width;
        private float _height;
        /// <summary>
        /// Not const, because the third constructor overrides it before the window is built.
        /// </summary>
        private float _topBarHeight = 80;
        private const float _defaultWidth = 1860;
        private const float _defaultHeight = 930;
        private const float _shadowDistance = 15;
        #endregion
        #region Functions

        public PlainWindow()
        {
            _width = _defaultWidth;
            _height = _defaultHeight;
            this.CreateWindow(_defaultWidth, _defaultHeight);
        }
        
        public PlainWindow(float width, float height)
        {
            _width = width;
            _height = height;
            this.CreateWindow(width, height);
        }
        
        public PlainWindow(float width, float height, float topBarheight)
        {
            _width = width;
            _height = height;
            // This must come before CreateWindow, which reads _topBarHeight to size the content,
            // the top bar and the close button.
            this._topBarHeight = topBarheight;
            this.CreateWindow(width, height);
        }

        #endregion

        /// <summary>
        /// The top bar keeps its height, and the content gets the remainder. Only the close
        /// button's X is recomputed, and its Y stays where CreateWindow put it.
        /// </summary>
        public void Resize(float width, float height)
        {
            _width = width;
            _height = height;
            this.AnchorBounds = new Rectangle(0, 0, width, height);
            this._shadow.Width = width + 30;
            this._shadow.Height = height + 30;

            this._bg.Width = width;
            this._bg.Height = height;

            this.topBar.AnchorBounds = new Rectangle(0, 0, width, this.topBar.AnchorBounds.Height);
            this.content.AnchorBounds = new Rectangle(0, 0, width, height - this.topBar.AnchorBounds.Height);

            this.closeButton.X = width - this.closeButton.AnchorBounds.Width - 25;
        }

        private void CreateWindow(float width, float height)
        {
            AnchorBounds = new Rectangle(0, 0, width, height);

            // Shadow
            _shadow = new NineSliceSprite("Menus/assets/png/" + common.panel_bg_shadow, width + 30, height + 30, 30, 30, 30, 30);
            _shadow.X = -15;
            _shadow.Y = -15;
            _shadow.MouseEnabled = false;
            _shadow.Name = "shadow";
            this.AddChild(_shadow);

            // Background
            _bg = new NineSliceSprite("Menus/assets/png/" + common.panel_bg, width, height, 5, 5, 5, 5);
            // Tints the panel image toward a blue-grey at full strength.
            UserInterface.Utilities.Colorize.Tint(_bg, 0xBDC9D9, 100);
            _bg.Name = "bg";
            this.AddChild(_bg);

            // Content
            content = new ContainerControl();
            content.AnchorBounds = new Rectangle(0, 0, width, height - _topBarHeight);
            content.Y = _topBarHeight;
            content.Name = "content";
            AddChild(content);
            
            // Top bar
            topBar = new ContainerControl();
            // The top bar ignores the mouse itself, but it still holds the close button.
            topBar.MouseEnabled = false;
            topBar.AnchorBounds = new Rectangle(0, 0, width, _topBarHeight);
            topBar.Name = "topBar";
            AddChild(topBar);
                        

            // Button
            closeButton = UserInterface.Utilities.MenuUtils.CreateBitmapButton(40, 40, common.btn_close_purple);
            closeButton.Name = "closeButton";
            
           closeButton.X = width - closeButton.AnchorBounds.Width - 25;
           // Centres the button vertically in the top bar: with the default 80 height and a
           // 40-tall button, Y = (80 - 40) / 2 = 20. With no top bar it falls back to a fixed 10
           // from the top.
           if (_topBarHeight != 0)
           {
                closeButton.Y = (_topBarHeight - closeButton.AnchorBounds.Height) / 2f;
           }
           else
           {
               closeButton.Y = 10; 
           }
            topBar.AddChild(closeButton);

        }
    }
}
