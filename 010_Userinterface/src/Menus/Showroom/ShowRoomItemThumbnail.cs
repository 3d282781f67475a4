/*
 * Displays one car in the showroom as a tappable thumbnail: a nine-slice background, a square
 * preview image and a name, with taps passed to a callback supplied by the caller. The
 * parameterless constructor builds the whole layout from the static Width, and SetContent then
 * binds a Car, the callback and a new width. Taps reach the callback only while the control is on
 * stage, and UpdateSelection swaps the background image between the plain and the blue variant.
 */
using Game.Data.Cars;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.Showroom
{
    internal class ShowRoomItemThumbnail : Control, IFastAccess
    {
        private bool _selected = false;
        private Textfield _carName;

        private ImageLoaderBase _icon;
        private NineSliceSprite _bg;
        private Action<Car> _onTouch;

        private const float _minDistanceForGrab = 10;
        private const float _maxAngleForGrab = 70;

        private const float _nameHeight = 80;
        private const float _topInfoHeight = 50;

        private const uint _canBuyBgColor = 3173279;
        private const uint _maxReachedBgColor = 1256018;
        private const uint _lockedBgColor = 2894892;
        private const uint _lockedIconBgColor = 3881787;
        public static float Width { get; set; } = 250;
        private float _height;
        public Car data { get; private set; }
        private const float _hMargins = 10;
        private const float _vMargins = 0;
        private const float _iconMargins = 20;
        public ImageLoaderBase Icon => _icon;

        public ShowRoomItemThumbnail()
        {
            // Height is Width plus 30%, read from the static Width at construction time; with
            // Width 250 it is 325.
            _height = Width + Width * 0.3f;
            AnchorBounds = new Rectangle(0, 0, Width, _height);

            // The background is _hMargins wider than the anchor bounds, so it is 260 wide when
            // Width is 250.
            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.btn_generique, AnchorBounds.Width + _hMargins, _height, 0, 0, 0, 0);
            AddChild(_bg);

            CreateInfo();

            // TouchTap is subscribed when the control joins the stage and unsubscribed when it
            // leaves, so the callback only fires while the control is displayed.
            AddedToStage += OnAdded;
            RemovedFromStage += OnRemoved;
            MouseEnabled = true;
        }
        private void CreateInfo()
        {
            ContainerControl carName = new ContainerControl();
            carName.AnchorBounds = new Rectangle(0, 0, Width, _height);
            AddChild(carName);

            _carName = new Textfield();
            _carName.X = _hMargins;
            // The name box begins just under the icon area (Y = 250 + 0 - 5 = 245 at Width 250)
            // and is 80 high with bottom alignment, so its text sits against the thumbnail's
            // bottom edge at 325.
            _carName.Y = Width + _vMargins - 5;
            _carName.Width = carName.AnchorBounds.Width - _iconMargins;
            _carName.Height = _nameHeight;
            _carName.FontSize = 35;
            _carName.FontName = "rajdhani_semibold";
            _carName.TextColor = 0xEAECF6;
            _carName.AntiSpillType = AntiSpillType.None;
            _carName.Align = TextFormatAlign.Center;
            _carName.VAlign = TextFormatVAlign.Bottom;
            _carName.Leading = -10;
            _carName.Multiline = true;
            carName.AddChild(_carName);

            carName.MouseChildren = false;
            carName.MouseEnabled = false;

            ContainerControl imageWrapper = new ContainerControl();
            // The icon area is square, inset by _iconMargins on every side: 210 by 210 at offset
            // 20 when Width is 250.
            imageWrapper.AnchorBounds = new Rectangle(0, 0, Width - _iconMargins * 2, Width - _iconMargins * 2);
            imageWrapper.X = _iconMargins;
            imageWrapper.Y = _iconMargins;
            imageWrapper.MouseChildren = false;
            imageWrapper.MouseEnabled = false;
            AddChild(imageWrapper);

            _icon = new ImageLoaderBase(imageWrapper.AnchorBounds.Width, imageWrapper.AnchorBounds.Height);
            // The hit rectangle grows back out by the margin on each side, so it covers -20,-20 to
            // 230,230 in wrapper space, which is the full 250-wide square.
            _icon.HitRect = new Rectangle(-_iconMargins, -_iconMargins, imageWrapper.AnchorBounds.Width + _iconMargins * 2, imageWrapper.AnchorBounds.Height + _iconMargins * 2);
            // The pivot is the centre of the icon area, (105, 105) at Width 250.
            _icon.Pivot = new Vector2(imageWrapper.AnchorBounds.Width / 2, imageWrapper.AnchorBounds.Height / 2);
            imageWrapper.AddChild(_icon);
        }
        void OnAdded(object sender, EventArgs e)
        {
            TouchTap += OnSelectCar;
        }
        void OnRemoved(object sender, EventArgs e)
        {
            TouchTap -= OnSelectCar;
        }
        void OnSelectCar(object sender, TouchEventArgs touchEvent)
        {
            // Passes the currently bound car; with no callback set, the tap does nothing.
            _onTouch?.Invoke(data);
        }
        void OnTouchTap(object sender, TouchEventArgs touchEvent)
        {
        }
        /// <summary>
        /// Builds the layout through the parameterless constructor first, because SetContent writes
        /// into _carName and _icon.
        /// </summary>
        public ShowRoomItemThumbnail(Car data, float width, Action<Car> OnTouch) : this()
        {
            SetContent(data, width, OnTouch);
        }
        public void SetContent(Car data, float width, Action<Car> OnTouch)
        {
            this.data = data;
            _onTouch = OnTouch;
            // Width is static, so this changes the size of thumbnails constructed afterward; this
            // instance's layout has already been built from the earlier value.
            Width = width;
            _carName.Text = data.Name;
            _icon.FullImagePath = data.ImagePreviewPath;
            Colorize.SetColorMatrix(_icon.Bitmap, 0, 0, 0);
        }
        /// <summary>
        /// Selecting always sets the blue image, while deselecting only resets the image if this
        /// thumbnail was selected before, so repeated deselects do not reassign the path.
        /// </summary>
        public void UpdateSelection(bool selected)
        {
            if (selected)
            {
                _bg.ImagePath = "Menus/assets/png/" + Assets.common.btn_generique_blue;
                _selected = true;
            }
            else if (_selected)
            {
                _bg.ImagePath = "Menus/assets/png/" + Assets.common.btn_generique;
                _selected = false;
            }
        }
    }
}
