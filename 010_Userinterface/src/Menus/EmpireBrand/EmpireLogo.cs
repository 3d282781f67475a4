/*
 * Builds an empire logo from five stacked bitmap layers described by an EmpireLogoData: a side
 * layer, a tinted background, a tinted icon, an additive top layer and a screen-blended
 * reflection. Setup creates the layers once. Any assignment to LogoData, or a changed
 * UseCompositeBG value, reruns UpdateLogo, which loads, fits, centres and tints the images. It
 * shows the composite layers only when the composite top image has bitmap data.
 */
using System.Drawing;

using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode;
using Ixtarex.Engine.UI.Flash.Filters;

using UserInterface.Controls;

using Game.Components.PlayerProfile;
using UserInterface.Utilities;

namespace UserInterface.Menus.EmpireBrand
{
    public class EmpireLogo : DisplayObjectContainer
    {
        [FastAccess]
        private BitmapBase _side;

        [FastAccess]
        private BitmapBase _background;

        [FastAccess]
        private BitmapBase _background2;

        [FastAccess]
        private BitmapBase _icon;

        [FastAccess]
        private BitmapBase _refection;

        /// <summary>
        /// When true, UpdateLogo tries the composite top, side and reflection images and fits the
        /// icon into the smaller composite box.
        /// </summary>
        [FastAccess]
        private bool _useCompositeBG = false;
        public bool UseCompositeBG
        {
            get { return _useCompositeBG; }
            set
            {
                //Only apply on different data
                if (value != _useCompositeBG)
                {
                    _useCompositeBG = value;
                    //Set up again
                    UpdateLogo();
                }
            }
        }

        [FastAccess]
        private PlayerProfileComponent.EmpireLogoData _logoData { get;set; }
        /// <summary>
        /// Every assignment reruns UpdateLogo, even with the same data; the constructors rely on
        /// this to draw the first logo.
        /// </summary>
        public PlayerProfileComponent.EmpireLogoData LogoData
        {
            get { return _logoData; }
            set
            {
                _logoData = value;
                UpdateLogo();
            }
        }

        /// <summary>
        /// Box shared by every layer except the icon, which uses _iconRect, or _iconCompositeRect
        /// while composite layers are shown.
        /// </summary>
        private static Rectangle _backgroundRect = new Rectangle(0, 0, 500, 500);
        private static Rectangle _iconRect = new Rectangle(110, 110, 280, 280);
        private static Rectangle _iconCompositeRect = new Rectangle(130, 140, 220, 220);

        #region Constructor
        public EmpireLogo(bool useCompositeBG = false)
        {
            // Writes the field rather than the property, so the setter cannot call UpdateLogo
            // before Setup has created the bitmaps.
            _useCompositeBG = useCompositeBG;
            Setup();
            LogoData = new PlayerProfileComponent.EmpireLogoData();
        }

        public EmpireLogo(PlayerProfileComponent.EmpireLogoData fromData, bool useCompositeBG = false)
        {
            _useCompositeBG = useCompositeBG;
            Setup();
            LogoData = fromData;
        }

        /// <summary>
        /// Children are added in drawing order, so later ones cover earlier ones: side at the back,
        /// then background, icon, additive top and screen-blended reflection in front.
        /// </summary>
        private void Setup()
        {
            _side = new BitmapBase();
            _side.X = _backgroundRect.X;
            _side.Y = _backgroundRect.Y;
            AddChild(_side);

            _background = new BitmapBase();
            _background.X = _backgroundRect.X;
            _background.Y = _backgroundRect.Y;
            AddChild(_background);

            _icon = new BitmapBase();
            _icon.X = _iconRect.X;
            _icon.Y = _iconRect.Y;
            AddChild(_icon);

            _background2 = new BitmapBase();
            _background2.X = _backgroundRect.X;
            _background2.Y = _backgroundRect.Y;
            _background2.BlendMode = BlendMode.Add;
            AddChild(_background2);

            _refection = new BitmapBase();
            _refection.X = _backgroundRect.X;
            _refection.Y = _backgroundRect.Y;
            _refection.BlendMode = BlendMode.Screen;
            AddChild(_refection);
        }
        #endregion

        #region MainMethods
        public void UpdateLogo()
        {
            bool showComposite = _useCompositeBG;

            _background.Img = showComposite ? LogoData.ComposeTop : LogoData.BackgroundPath;

            //if _useCompositeBG is true, and the composition is not done so far, only load the background and move on
            if (showComposite && _background.Bitmap.BitmapData == null)
            {
                showComposite = false;
                _background.Img = LogoData.BackgroundPath;
            }
            // Fits the image into the 500 by 500 box keeping its aspect ratio, e.g. 1000 by 800
            // gives min(0.5, 0.625) = 0.5; a zero or NaN size keeps factor 1. The factor
            // multiplies the current Scale.
            var scale = !_background.Size.IsZero && !_background.Size.IsNaN ? GameMath.Min(_backgroundRect.Width / _background.Width, _backgroundRect.Height / _background.Height) : 1;
            _background.Scale *= new Vector3(scale, scale, scale);
            // Centres a side that is smaller than the box, e.g. a width of 400 gives X = 0 + (500
            // - 400) / 2 = 50; a larger side sits at the box edge.
            _background.X = _background.Width < _backgroundRect.Width ? _backgroundRect.X + ((_backgroundRect.Width - _background.Width) / 2) : _backgroundRect.X;
            _background.Y = _background.Height < _backgroundRect.Height ? _backgroundRect.Y + ((_backgroundRect.Height - _background.Height) / 2) : _backgroundRect.Y;
            var backgroundTintColor = Color32.FromARGB(LogoData.ColorBG);
            Colorize.Tint(_background, backgroundTintColor);

            _icon.Img = LogoData.IconPath;
            // Same fit-and-centre steps as the background, in the box chosen by whether the
            // composite is shown.
            var rect = showComposite ? _iconCompositeRect : _iconRect;
            var scaleIcon = !_icon.Size.IsZero && !_icon.Size.IsNaN ? GameMath.Min(rect.Width / _icon.Width, rect.Height / _icon.Height) : 1;
            _icon.Scale *= new Vector3(scaleIcon, scaleIcon, scaleIcon);
            _icon.X = _icon.Width < rect.Width ? rect.X + ((rect.Width - _icon.Width) / 2) : rect.X;
            _icon.Y = _icon.Height < rect.Height ? rect.Y + ((rect.Height - _icon.Height) / 2) : rect.Y;
            Colorize.Tint(_icon, Color32.FromARGB(LogoData.ColorIcon));

            // Hidden both when composite is off and when it fell back to the plain background
            // above.
            _background2.Visible = _refection.Visible = _side.Visible = showComposite;
            if (showComposite)
            {
                _background2.Img = LogoData.ComposeTop;
                _side.Img = LogoData.ComposeSide;
                _refection.Img = LogoData.ComposeReflection;
                // The overlays copy the background's scale and position so they line up with it.
                _refection.Scale = _background2.Scale = _side.Scale = _background.Scale;
                _refection.X = _background2.X = _side.X = _background.X;
                _refection.Y = _background2.Y = _side.Y = _background.Y;
            }
        }

        /// <summary>
        /// Drops the images only; visibility, scale and position are left unchanged.
        /// </summary>
        public void ClearTexture()
        {
            _background.Img = null;
            _background2.Img = null;
            _side.Img = null;
            _icon.Img = null;
            _refection.Img = null;
        }
        #endregion
    }
}
