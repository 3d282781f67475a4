/*
 * Shows a large blueprint card for one car: a rarity header with an icon, the blueprint picture, a
 * car-class badge, a frame and a footer with the car's make and name. The constructor builds all
 * child sprites once through Init, CreateHeader and CreateFooter, and fills in no car data.
 * SetContent later finds the car for a token, looks up the player's progression entry for that
 * car, and sets images, texts and positions from the car data. The Car overload passes the car it
 * is given so the token overload does not search for it again.
 */
using System;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using Game;
using Game.Data;
using Game.Data.Cars;
using Game.Components.PlayerProfile;
using Game.Data.Generic.Cells;
using Game.Utils;
using Textfield = Ixtarex.Engine.UI.Flash.Text.Textfield;

using TextFormatAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign;
using TextFormatVAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign;
using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using DisplayObjectContainer = Ixtarex.Engine.UI.Flash.Display.DisplayObjectContainer;
using InteractiveObject = Ixtarex.Engine.UI.Flash.Display.InteractiveObject;
using Colorize = UserInterface.Utilities.Colorize;
using RelevantTextField = UserInterface.Popups.IAPBundlePopup.Component.RelevantTextField;
using IRelevant = UserInterface.Popups.IAPBundlePopup.Component.IRelevant;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;

namespace UserInterface.Components.Generic
{
    /// <summary>
    /// Also carries the IRelevant data-binding properties, so it can be used where
    /// RelevantTextField-style bindings are expected.
    /// </summary>
    public class BigBlueprint : ContainerControl, IRelevant
    {
        ContainerControl _header;
        TextBase _headerLabel;
        BitmapBase _headerIco;

        ContainerControl _footer;
        TextBase _carMake;
        TextBase _carName;
        BitmapBase _frame;

        BitmapBase _content;
        BitmapBase _carClassImg;
        RectangleSprite _carClassBg;

        /// <summary>
        /// Last token passed to SetContent. It is the key that the table lookups match against.
        /// </summary>
        Token _data;
        Car _carData;
        /// <summary>
        /// Player progression entry for the resolved car. It is only replaced when a car is
        /// resolved.
        /// </summary>
        PlayerProgressionComponent.ICarInfo _carInfo;
        public PlayerProgressionComponent.ICarInfo CarInfo { get { return _carInfo; } }
        /// <summary>
        /// Size of the frame bitmap after SetContent scales it. Before that, it reflects whatever
        /// the empty frame reports.
        /// </summary>
        public float FrameWidth { get => _frame.Width; }
        public float FrameHeight { get => _frame.Height; }

        #region RelevantTextField

        /// <summary>
        /// Binding settings default to None and index 0 until a caller sets them.
        /// </summary>
        public RelevantTextField.EDataSource DataSource { get; set; } = RelevantTextField.EDataSource.None;
        public RelevantTextField.EDataProperty DataProperty { get; set; } = RelevantTextField.EDataProperty.None;
        public int Index { get; set; } = 0;

        #endregion

        public BigBlueprint()
        {
            Init();
        }

        /// <summary>
        /// Stores the car first and passes hasCarData as true, so the token overload keeps this car
        /// instead of clearing it.
        /// </summary>
        public void SetContent(Car data)
        {
            _carData = data;
            SetContent(data.BlueprintToken, true);
        }

        public void SetContent(Token data, bool hasCarData = false)
        {
            _data = data;

            // Without a car given by the caller, an earlier car must be dropped, or the next card
            // would keep showing it.
            if (!hasCarData)
            {
                _carData = null;
            }

            // The token is first matched as a blueprint token, then, at the next step, as the
            // car's own token. A car found by the first match wins.
            if (_carData == null)
            {
                _carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == _data.ID).FirstOrDefault();
            }

            if (_carData == null)
            {
                _carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == _data.ID).FirstOrDefault();
            }

            // Nothing on the card changes unless a car is found and the player has a progression
            // entry for it. Otherwise the previous visuals stay.
            if (_carData != null)
            {
                var ppc = GameDll.World.GetProfileComponent<PlayerProgressionComponent>();
                _carInfo = (from cp in ppc.CarInfos
                            where cp.Data != null
                            where cp.Data.Id == _carData.Id
                            select cp).FirstOrDefault();


                if (_carInfo != null)
                {
                    // The frame is cleared first, so a rarity outside 1 to 4 leaves no frame image
                    // and keeps the old header text.
                    _frame.Img = "";
                    var brand = (from cm in CarMakes.Table
                                 where cm.Id == _carData.BrandID.Data.Id
                                 select cm).FirstOrDefault();

                    _carMake.Text = brand.NameCaps.LocString();
                    _carName.Text = _carData.ShortName.LocString().ToLocalUpper();

                    switch (_carInfo.Data.CarRarity)
                    {
                        case 1:
                            _frame.Img = Assets.collection.blueprint_common;
                            _headerLabel.Text = "menu.RARITY_COMMON".LocString();
                            break;
                        case 2:
                            _frame.Img = Assets.collection.blueprint_rare;
                            _headerLabel.Text = "menu.RARITY_RARE".LocString();
                            break;
                        case 3:
                            _headerLabel.Text = "menu.RARITY_EPIC".LocString();
                            _frame.Img = Assets.collection.blueprint_epic;
                            break;
                        case 4:
                            _headerLabel.Text = "menu.RARITY_LEGENDARY".LocString();
                            _frame.Img = Assets.collection.blueprint_legendary;
                            break;
                    }

                    // Fixed to the card's 574 width. Copying ScaleX into ScaleY keeps the image's
                    // aspect ratio.
                    _frame.Width = 574;
                    _frame.ScaleY = _frame.ScaleX;

                    // The content is cleared so that a car without a blueprint token does not keep
                    // the previous car's picture.
                    _content.Img = "";
                    if (_carData.BlueprintToken != null)
                    {
                        _content.Img = _carData.BlueprintImagePath;
                        _content.Width = 534;
                        _content.ScaleY = _content.ScaleX;
                        _content.X = 34;
                        _content.Y = 67;
                    }

                    _carClassImg.Img = UserInterface.Utilities.MenuUtils.GetSmallClassImage(_carData.CarClass);
                    // Puts the class badge 15 units in from the content's left edge, with its
                    // bottom 10 units above the content's bottom edge. If the content is empty,
                    // this uses the empty bitmap's height.
                    _carClassImg.X = _content.X + 15;
                    _carClassImg.Y = _content.Y + _content.Height - (_carClassImg.Height + 10);

                    // Centres the 70x70 dark backing square on the badge, whatever the badge's
                    // size.
                    _carClassBg.X = _carClassImg.X + _carClassImg.Width * 0.5f - _carClassBg.Width * 0.5f;
                    _carClassBg.Y = _carClassImg.Y + _carClassImg.Height * 0.5f - _carClassBg.Height * 0.5f;

                    // Centres the icon, the 5-unit gap and the label together in the header. For
                    // example, with a 34-wide icon and 200-wide text, w is 239, the icon X is 190
                    // − 119.5 = 70.5 and the label X is 109.5.
                    float w = _headerIco.Width + 5 + _headerLabel.TextWidth;
                    _headerIco.X = _header.AnchorBounds.Width * 0.5f - w * 0.5f;
                    _headerLabel.X = _headerIco.X + _headerIco.Width + 5;
                }
            }
        }

        /// <summary>
        /// Children are added from back to front: content, class backing, class image, frame,
        /// header, footer. This lets the frame cover the edges of the picture, and the texts sit on
        /// top.
        /// </summary>
        private void Init()
        {
            // The card size must be set before CreateFooter, which positions the footer from this
            // height.
            AnchorBounds = new Rectangle(0, 0, 574, 537);

            _content = new BitmapBase();
            AddChild(_content);

            _carClassBg = new RectangleSprite(70, 70, Color32.Black, Color32.Black);
            _carClassBg.Alpha = 0.7f;
            AddChild(_carClassBg);

            _carClassImg = new BitmapBase();
            AddChild(_carClassImg);

            _frame = new BitmapBase();
            AddChild(_frame);

            CreateHeader();
            CreateFooter();
        }

        private void CreateHeader()
        {
            _header = new ContainerControl();
            _header.AnchorBounds = new Rectangle(0, 0, 380, 54);
            _header.X = 125;
            _header.Y = 15;
            AddChild(_header);

            _headerIco = new BitmapBase();
            _headerIco.Img = "Menus/assets/png/" + Assets.common.icon_blueprint;
            _header.AddChild(_headerIco);

            // The icon height is 54 − 20 = 34. Setting ScaleX from ScaleY keeps it proportional,
            // and its Y works out to 27 − 17 = 10, centring it vertically.
            _headerIco.Height = _header.AnchorBounds.Height - 20;
            _headerIco.ScaleX = _headerIco.ScaleY;
            _headerIco.Y = _header.AnchorBounds.Height * 0.5f - _headerIco.Height * 0.5f;
            // Tints the icon white to match the label colour.
            Colorize.Tint(_headerIco, 0xffffff);

            _headerLabel = new TextBase();
            _headerLabel.Name = "_headerLabel";
            _headerLabel.FontSize = 40;
            // The label spans the whole header. Its X is moved later by SetContent, using the
            // measured TextWidth.
            _headerLabel.Width = _header.AnchorBounds.Width;
            _headerLabel.Height = _header.AnchorBounds.Height;
            _headerLabel.FontName = "rajdhani_semibold";
            _headerLabel.TextColor = 0xffffff;
            _headerLabel.Align = TextFormatAlign.Left;
            _headerLabel.VAlign = TextFormatVAlign.Center;
            _headerLabel.MouseEnabled = false;
            _headerLabel.Text = "SOME TEXT";
            _header.AddChild(_headerLabel);
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            _footer.AnchorBounds = new Rectangle(0, 0, 380, 105);
            _footer.X = 70;
            // Places the footer 10 units above the card's bottom edge: 537 − 105 − 10 = 422.
            _footer.Y = base.AnchorBounds.Height - _footer.AnchorBounds.Height - 10;
            AddChild(_footer);

            // Make and name each take half of the 105-high footer. The name is given 20 units less
            // width than the make.
            _carMake = new TextBase();
            _carMake.Name = "_carMake";
            _carMake.FontSize = 35;
            _carMake.Width = _footer.AnchorBounds.Width - 20;
            _carMake.Height = _footer.AnchorBounds.Height * 0.5f;
            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.TextColor = 0xffffff;
            _carMake.Align = TextFormatAlign.Left;
            _carMake.VAlign = TextFormatVAlign.Center;
            _carMake.MouseEnabled = false;
            _carMake.Text = "SOME TEXT";
            _carMake.Y = 5;
            _carMake.X = 5;
            _footer.AddChild(_carMake);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontSize = 40;
            _carName.Width = _footer.AnchorBounds.Width - 40;
            _carName.Height = _footer.AnchorBounds.Height * 0.5f;
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.TextColor = 0xffffff;
            _carName.Align = TextFormatAlign.Left;
            _carName.VAlign = TextFormatVAlign.Center;
            _carName.MouseEnabled = false;
            _carName.Text = "SOME TEXT";
            _footer.AddChild(_carName);

            // Starts the name just above the footer's midpoint, at 52.5 − 5 = 47.5. This makes it
            // overlap the make's 52.5-high area slightly.
            _carName.Y = _footer.AnchorBounds.Height * 0.5f - 5;
        }
    };
}
