/*
 * Builds a fixed-size blueprint card that shows a car's rarity frame and label, blueprint image,
 * class badge, make and short name. The constructors set the card size and call Init, which
 * creates the frame, the content image, the class badge background and the class badge image in
 * that stacking order, then the header and footer. SetContent resolves a Car from a token, either
 * by a car's blueprint token or by its own token, then looks up the player's car info for that
 * car. The visuals are filled in and laid out only when that info exists, and CarInfo exposes the
 * info that SetContent found.
 */
using System.Linq;
using Game;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Components.Generic
{
    [GenerateFastAccess]
    public class MediumBlueprint : ContainerControl
    {
        private ContainerControl _header;
        private TextBase         _headerLabel;
        private BitmapBase       _headerIco;
        private ContainerControl _footer;
        private TextBase         _carMake;
        private TextBase         _carName;
        private BitmapBase       _frame;
        /// <summary>
        /// The default size is 150 by 140. Init copies it into AnchorBounds, and the footer
        /// position is derived from it.
        /// </summary>
        private float            _width  = 150;
        private float            _height = 140;
        private BitmapBase       _content;
        private BitmapBase       _carClassImg;
        private RectangleSprite  _carClassBg;
        private Token            _data;
        private Car              _carData;
        private PlayerProgressionComponent.ICarInfo _carInfo;
        public PlayerProgressionComponent.ICarInfo CarInfo => _carInfo;

        public MediumBlueprint()
        {
            Init();
        }

        /// <summary>
        /// The width and height are assigned before Init runs, because Init reads them for
        /// AnchorBounds and for the footer's Y.
        /// </summary>
        public MediumBlueprint(float width, float height)
        {
            _width  = width;
            _height = height;
            Init();
        }

        /// <summary>
        /// Passing true keeps this car, so the Token overload neither clears it nor searches for
        /// it.
        /// </summary>
        public void SetContent(Car data)
        {
            _carData = data;
            SetContent(data.BlueprintToken, true);
        }

        /// <summary>
        /// With hasCarData false, any earlier car is dropped so the lookup starts again from the
        /// token. The token's ID is read in both lookups, so data must be non-null.
        /// </summary>
        public void SetContent(Token data, bool hasCarData = false)
        {
            _data = data;
            if (!hasCarData)
            {
                _carData = null;
            }

            // The first match tries cars whose blueprint token has this ID, skipping cars that
            // have no Token or no blueprint token.
            if (_carData == null)
            {
                _carData = Cars.Table.Where(c => c.Token != null && c.BlueprintToken != null && c.BlueprintToken.ID == _data.ID)
                               .FirstOrDefault();
            }

            // If no blueprint matched, the search falls back to a car whose own token has this ID.
            if (_carData == null)
            {
                _carData = Cars.Table.Where(c => c.Token != null && c.Token.ID == _data.ID)
                               .FirstOrDefault();
            }

            if (_carData != null)
            {
                var playerProgressionComponent = GameDll.World.GetProfileComponent<PlayerProgressionComponent>();
                _carInfo = playerProgressionComponent.CarInfos.Where(cp => cp.Data != null && cp.Data.Id == _carData.Id).FirstOrDefault();

                // If the player has no entry for this car, nothing visible changes, and the text
                // fields keep their earlier or placeholder text.
                if (_carInfo != null)
                {
                    // The frame is cleared before the switch, so a rarity outside 1 to 4 leaves no
                    // frame image, while the header label keeps its previous text.
                    _frame.Img = "";
                    var make = CarMakes.Table.Where(cm => cm.Id == _carData.BrandID.Data.Id)
                                       .FirstOrDefault();

                    _carMake.Text = make.NameCaps.LocString();
                    _carName.Text = _carData.ShortName.LocString().ToLocalUpper();

                    switch (_carInfo.Data.CarRarity)
                    {
                        case 1: // LM_RARE_COMMON
                            _frame.Img      = $"Menus/assets/png/{Assets.collection.blueprint_common_medium}";
                            _headerLabel.Text = "menu.RARITY_COMMON".LocString();
                            break;
                        case 2: // LM_RARE_RARE
                            _frame.Img      = $"Menus/assets/png/{Assets.collection.blueprint_rare_medium}";
                            _headerLabel.Text = "menu.RARITY_RARE".LocString();
                            break;
                        case 3: // LM_RARE_EPIC
                            _frame.Img      = $"Menus/assets/png/{Assets.collection.blueprint_epic_medium}";
                            _headerLabel.Text = "menu.RARITY_EPIC".LocString();
                            break;
                        case 4: // LM_RARE_LEGENDARY
                            _frame.Img      = $"Menus/assets/png/{Assets.collection.blueprint_legendary_medium}";
                            _headerLabel.Text = "menu.RARITY_LEGENDARY".LocString();
                            break;
                    }

                    // The image is cleared first so that a car without a blueprint token shows no
                    // stale image from an earlier call.
                    _content.Img = "";
                    if (_carData.BlueprintToken != null)
                    {
                        _content.Img = _carData.BlueprintMediumImagePath;

                        // Setting the width to 140 and then copying ScaleX into ScaleY keeps the
                        // image's aspect ratio. The X and Y offsets place it inside the frame.
                        _content.Width   = 140;
                        _content.ScaleY  = _content.ScaleX;
                        _content.X       = 9;
                        _content.Y       = 18;
                    }

                    // The badge is scaled to 20 high with uniform scale, then placed 4 right of
                    // the content's left edge with its bottom 2.5 above the content's bottom. For
                    // example, with content at Y 18 and height 100, Y = 18 + 100 - 22.5 = 95.5.
                    _carClassImg.Img    = MenuUtils.GetSmallClassImage(_carData.CarClass);
                    _carClassImg.Height = 20;
                    _carClassImg.ScaleX = _carClassImg.ScaleY;
                    _carClassImg.X      = _content.X + 4;
                    _carClassImg.Y      = _content.Y + _content.Height - (_carClassImg.Height + 2.5f);
                    // This centres the 18 by 18 background on the badge, so X = badge X + badge
                    // width / 2 - 9, and Y works the same way.
                    _carClassBg.X       = _carClassImg.X + (_carClassImg.Width * 0.5f - _carClassBg.Width * 0.5f);
                    _carClassBg.Y       = _carClassImg.Y + (_carClassImg.Height * 0.5f - _carClassBg.Height * 0.5f);

                    // This centres the icon, a 5 gap and the label's text width as one group in
                    // the 100-wide header. For example, with an icon 9 wide and text 40 wide, the
                    // group is 54 wide, so the icon sits at X 50 - 27 = 23 and the label at 23 + 9
                    // + 5 = 37.
                    var _contentWidth = _headerIco.Width + 5 + _headerLabel.TextWidth;
                    _headerIco.X        = _header.AnchorBounds.Width * 0.5f - _contentWidth * 0.5f;
                    _headerLabel.X      = _headerIco.X + _headerIco.Width + 5;
                }
            }
        }

        #region PRIVATE_METHODS
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            _frame = new BitmapBase();
            AddChild(_frame);

            _content = new BitmapBase();
            AddChild(_content);

            // This is a black square at 70% alpha. It is added before _carClassImg so that it
            // draws beneath the badge.
            _carClassBg          = new RectangleSprite(18, 18, Color32.Black, Color32.Black, 1, -1, -1);
            _carClassBg.Alpha    = 0.7f;
            AddChild(_carClassBg);

            _carClassImg = new BitmapBase();
            AddChild(_carClassImg);

            // The header and footer are added last, so they draw above the frame and the content
            // image.
            CreateHeader();
            CreateFooter();
        }

        /// <summary>
        /// The header is a 100 by 11 strip at (30, 5) holding the blueprint icon and the rarity
        /// label.
        /// </summary>
        private void CreateHeader()
        {
            _header = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, 100, 11),
                X            = 30,
                Y            = 5
            };
            AddChild(_header);

            _headerIco = new BitmapBase
            {
                Img  = "Menus/assets/png/" + Assets.common.icon_blueprint
            };

            _header.AddChild(_headerIco);

            // The icon is 9 high with uniform scale and is centred vertically, so Y = 5.5 - 4.5 =
            // 1.
            _headerIco.Height = _header.AnchorBounds.Height - 2;
            _headerIco.ScaleX = _headerIco.ScaleY;
            _headerIco.Y      = _header.AnchorBounds.Height * 0.5f - _headerIco.Height * 0.5f;

            Colorize.Tint(_headerIco, 0x00FFFFFF, 1f);

            // The label spans the whole header. Its placeholder text is replaced in SetContent,
            // where its X is also set from the measured text width.
            _headerLabel = new TextBase
            {
                Name          = "_headerLabel",
                FontSize      = 11,
                Width         = _header.AnchorBounds.Width,
                Height        = _header.AnchorBounds.Height,
                FontName      = "rajdhani_semibold",
                TextColor     = 0xFFFFFFu,
                Align         = TextFormatAlign.LEFT,
                VAlign        = TextFormatVAlign.CENTER,
                MouseEnabled  = false,
                Text          = "SOME TEXT",
                Y             = -1
            };

            _header.AddChild(_headerLabel);
        }

        /// <summary>
        /// The footer's Y comes from the card height already set in AnchorBounds. With the default
        /// height of 140, Y = (140 - 24) - 9 = 107.
        /// </summary>
        private void CreateFooter()
        {
            _footer = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, 100, 24),
                X            = 15,
                Y            = (AnchorBounds.Height - 24) - 9
            };
            AddChild(_footer);

            // The make row is 95 wide and 12 high, at (2, 5) inside the footer.
            _carMake = new TextBase
            {
                Name       = "_carMake",
                FontSize   = 13,
                Width      = _footer.AnchorBounds.Width - 5,
                Height     = _footer.AnchorBounds.Height * 0.5f,
                FontName   = "Raleway_SemiBoldItalic",
                TextColor  = 0xFFFFFFu,
                Align      = TextFormatAlign.LEFT,
                VAlign     = TextFormatVAlign.CENTER,
                MouseEnabled = false,
                Text       = "SOME TEXT",
                Y          = 5,
                X          = 2
            };

            _footer.AddChild(_carMake);

            // The name row is 85 wide and 12 high. Its Y is assigned after it is added to the
            // footer.
            _carName = new TextBase
            {
                Name       = "_carName",
                FontSize   = 13,
                Width      = _footer.AnchorBounds.Width - 15,
                Height     = _footer.AnchorBounds.Height * 0.5f,
                FontName   = "Raleway_SemiBoldItalic",
                TextColor  = 0xFFFFFFu,
                Align      = TextFormatAlign.LEFT,
                VAlign     = TextFormatVAlign.CENTER,
                MouseEnabled = false,
                Text       = "SOME TEXT"
            };

            _footer.AddChild(_carName);
            _carName.Y = 15;
        }
        #endregion
    }
}
