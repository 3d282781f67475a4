/*
 * Builds one selectable tile of a career car-selection list, showing a car preview, its class
 * letter and its power rating (PR). The constructor lays out the fixed layers once, and SetContent
 * then fills them from a car info and a recommended PR. SetContent must come after construction,
 * since it writes into controls made in CreateCarContainer, and each call resets the tile to
 * unselected. Selected only toggles the highlight bitmap.
 */
using Game.Components;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Menus.Racing;
using static UserInterface.Assets.collection;

namespace UserInterface.Menus.CareerMenu
{
    using PlayerProfile = Game.Components.PlayerProfile;
    [Fast]
    internal class CareerCarSelectionItemView : ContainerControl
    {
        private PlayerProfile.PlayerProgressionComponent.ICarInfo _carInfos;
        private bool _selected = false;
        /// <summary>
        /// The setter relies on _bgSelected, which Init creates, so it works on any constructed
        /// view.
        /// </summary>
        public bool Selected { get => _selected; set
            {
                _selected = value;
                _bgSelected.Visible = value;
            }
        }

        private RaceClassDisplay _raceClass;
        private ContainerControl _carContainer;
        private BitmapBase _bgUnlocked, _tintScreen, _tintScreenColor, _bgImageBlueprint;

        private Sprite _carImage;
        private TextBase _prValue;
        private SkewedMask _bgPr;
        private BitmapBase _bgSelected;

        private Rectangle _insideAnchorBounds;

        public CareerCarSelectionItemView()
        {
            Init();
        }

        private void Init()
        {
            // The inner card is 320x225 inside the 345x245 outer bounds, leaving room for the
            // selection frame.
            _insideAnchorBounds = new Rectangle(0, 0, 320, 225);

            AnchorBounds = new Rectangle(0, 0, 345, 245);
            CreateCarContainer();
            // Shows "D" until SetContent sets the real class letter.
            _raceClass = new RaceClassDisplay(55, 35, 25);
            _raceClass.SetClass("D");
            _raceClass.X = 65;
            _raceClass.Y = 25;
            AddChild(_raceClass);
        }

        public void SetContent(PlayerProfile.PlayerProgressionComponent.ICarInfo carInfos, int prRecommendedValue)
        {
            this._carInfos = carInfos;
            // Clearing the selection here means a reused tile never keeps an old highlight.
            Selected = false;

            DrawBitmap(_carInfos.Data.ImagePreviewPath);
            _raceClass.SetClass(_carInfos.Data.CarClass.ClassLetter);
            // The shown PR is rounded, but the check below truncates with an int cast. For
            // example, a rating of 250.4 against a recommended 251 turns the text red.
            _prValue.Text = ((object)(int)GameMath.Round(_carInfos.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
            if (prRecommendedValue > (int)_carInfos.Stats.ToPowerRating())
            {
                // A PR below the recommended value gets red text with a red shadow. Otherwise it
                // gets the same white and blue style set in CreateCarContainer.
                _prValue.TextColor = 0xFC5775;
                _prValue.Filters = TextColors.RedShadow;
            }
            else
            {
                _prValue.TextColor = 0xFFFFFF;
                _prValue.Filters = TextColors.BlueShadow;
            }


            // The old transform is cleared first so the tint from an earlier car does not carry
            // over. MenuColor is read as hex digits with no leading '#'.
            _tintScreenColor.ClearColorTransform();
            _tintScreenColor.Tint(Ixtarex.Engine.Color32.ParseHex("#" + carInfos.Data.MenuColor));
        }

        private void CreateCarContainer()
        {
            // container
            _carContainer = new ContainerControl();
            _carContainer.Name = "_carContainer";
            _carContainer.AnchorBounds = _insideAnchorBounds;
            _carContainer.MouseEnabled = _carContainer.MouseChildren = false;
            AddChild(_carContainer);
            // AnchorBounds was just set to the inner rectangle, so this is 320 - 320 + 4 = 4.
            _carContainer.X = _insideAnchorBounds.Width - _carContainer.AnchorBounds.Width + 4;

            // backgorund unlocked
            _bgUnlocked = new BitmapBase();
            _bgUnlocked.Name = "_bgUnlocked";
            _bgUnlocked.Img = "Menus/assets/png/" + bg_unlocked;
            _bgUnlocked.Width = _insideAnchorBounds.Width;
            _bgUnlocked.Height = _insideAnchorBounds.Height;
            _carContainer.AddChild(_bgUnlocked);


            //tintScreen
            _tintScreen = new BitmapBase();
            _tintScreen.Name = "_tintScreen";
            _tintScreen.Img = "Menus/assets/png/" + tinted_part;
            _tintScreen.Width = _insideAnchorBounds.Width;
            _tintScreen.Height = _insideAnchorBounds.Height;
            _carContainer.AddChild(_tintScreen);


            // tintScreen color
            _tintScreenColor = new BitmapBase();
            _tintScreenColor.Name = "_tintScreenColor";
            _tintScreenColor.Img = "Menus/assets/png/" + tinted_part;
            _tintScreenColor.Width = _insideAnchorBounds.Width;
            _tintScreenColor.Height = _insideAnchorBounds.Height;
            _carContainer.AddChild(_tintScreenColor);
            // Screen blending lays the tinted copy over the plain tinted_part layer to colour it
            // with the car's menu colour.
            _tintScreenColor.BlendMode = Ixtarex.Engine.UI.Flash.Display.BlendMode.Screen;

            // All three card layers share the same 7,10 offset inside the container.
            _tintScreenColor.X = _tintScreen.X = _bgUnlocked.X = 7;
            _tintScreenColor.Y = _tintScreen.Y = _bgUnlocked.Y = 10;


            // PR background
            _bgPr = new SkewedMask(265, 45, 11);
            _bgPr.Alpha = 0.8f;
            _bgPr.X = 12;
            // Places the PR strip 14 px above the bottom of the outer bounds.
            _bgPr.Y = AnchorBounds.Height - _bgPr.Height - 14;
            AddChild(_bgPr);
            _bgPr.Tint(0x364F6E);

            // selected
            _bgSelected = new BitmapBase();
            _bgSelected.Img = UserInterface.Assets.car_select.carSelected;
            _bgSelected.Name = "_bgSelected";
            _bgSelected.Width = AnchorBounds.Width;
            _bgSelected.Height = AnchorBounds.Height;
            AddChild(_bgSelected);
            // Hidden until Selected is set to true.
            _bgSelected.Visible = false;


            // PR value
            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontName = "rajdhani_semibold";
            _prValue.Align = TextFormatAlign.RIGHT;
            _prValue.VAlign = TextFormatVAlign.MIDDLE;
            _prValue.FontSize = 30;
            _prValue.TextColor = 0xFFFFFF;
            _prValue.Filters = TextColors.BlueShadow;

            // The text box matches the strip's size and position, so the right-aligned number sits
            // at the strip's right end, centred vertically.
            _prValue.Width = _bgPr.Width;
            _prValue.Height = _bgPr.Height;
            _prValue.AntiSpillType = AntiSpillType.None;
            _prValue.Text = "_prValue";
            _prValue.Y = _bgPr.Y;
            _prValue.X = _bgPr.X;
            AddChild(_prValue);

            // CarPart
            _carImage = new Sprite();
            _carImage.Name = "_carImage";
            AddChild(_carImage);
        }

        private void DrawBitmap(string path)
        {
            BitmapData img = BitmapData.FromFile(path);
            // If the preview cannot be loaded, a placeholder image is used, so img is not null
            // below.
            if (img == null) img = BitmapData.FromFile("Menus/assets/png/" + UserInterface.Assets.debug.no_image);

            int tmpX = 45;
            // The ratio is 225 / (345 - 45) = 0.75, so a 400 px wide image gives a 300 px band.
            // tmpYSource centres that band vertically in the image.
            float tmpWidthSource = img.Width * (_carContainer.AnchorBounds.Height / (AnchorBounds.Width - tmpX));
            float tmpYSource = (img.Height - tmpWidthSource) / 2;

            _carImage.Graphics.Clear();
            _carImage.Graphics.BeginBitmapFill(img, Matrix.Identity, false);
            // Only the band is filled, so the parts of the image above and below it are cropped
            // away.
            _carImage.Graphics.DrawRect(new Rectangle(0, tmpYSource, img.Width, tmpWidthSource));
            _carImage.Graphics.EndFill();

            // The height is set to 225 + 15 = 240, then ScaleX copies ScaleY to keep the aspect
            // ratio.
            _carImage.Height = _carContainer.AnchorBounds.Height + 15;
            _carImage.Y = 25;
            _carImage.ScaleX = _carImage.ScaleY;
            // Integer division gives 45 / 2 = 22, so X = -3.
            _carImage.X = tmpX / 2 - 25;
        }
    }
}
