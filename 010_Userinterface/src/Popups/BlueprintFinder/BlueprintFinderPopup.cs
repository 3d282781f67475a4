/*
 * Builds and fills a popup for one car's blueprint: a header with the blueprint art, make, name
 * and rarity, a left footer with the car preview, power rating and blueprint count, and a right
 * footer listing where more blueprints can be obtained. ElementsSetup creates the controls with
 * placeholder text; Show then fills them from the PopupBluprintFinderArgs it receives and builds
 * _locationList, whose length becomes the scrolling list's item count. The list calls OnItemData
 * per row, which reads _locationList, _data and the active racing event to pick a fixed entry or a
 * race reward. The null placeholders Show adds must match the conditions OnItemData checks.
 */
#region USINGS

using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Utils;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Widgets.FlatGrey;
using System.Collections.Generic;
using System.Linq;
using Game.Utils.Extensions;
using Game.Utils;

#endregion

namespace UserInterface.Popups.BlueprintFinder
{
    public class BlueprintFinderPopup : PopupBase
    {
        private RectangleSprite _blocker;

        private TopBarWindow _window;

        private ContainerControl _header;
        private BigBlueprint _blueprintAsset;
        private TextBase _carMake;
        private TextBase _carName;
        private TextBase _blueprintRarity;

        private ContainerControl _footer;
        private ContainerControl _leftFooter;
        private ContainerControl _blueprintState;
        private TextBase _blueprintStateLabel;

        private ContainerControl _rightFooter;
        private TextBase _canBeFound;
        private TextBase _quantityLabel;

        /// <summary>
        /// Popup argument stored by Show and read again by OnItemData and _isEventCar whenever a
        /// row is bound.
        /// </summary>
        private PopupBluprintFinderArgs _data;
        /// <summary>
        /// Row source for _finderItemsList, indexed the same way as the list rows. Null entries are
        /// fixed rows that OnItemData fills itself. Non-null entries are races that still have
        /// blueprints to give.
        /// </summary>
        private List<RacingProgression.PotentialRewardForRace> _locationList;
        private ScrollingList _finderItemsList;

        private ContainerControl _carInfosContainer;
        private CarStarDisplay _carStarsDisplay;
        private BitmapBase _carBitmap;
        private TextBase _carPrLabel;

        private ContainerControl _noSourceContainer;
        private BitmapBase _warningIco;
        private TextBase _noSourceWarningLabel;

        /// <summary>
        /// These three properties are recomputed on every access, so they always follow the event
        /// that is active at that moment. _currentEvent is null when no event is active or the
        /// active one is not a racing event.
        /// </summary>
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private PlayerProgressionComponent.ICarInfo _eventCarInfo => Game.GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event.CarIdReal);
        /// <summary>
        /// True only when the active event's car has the same CarID as the car shown here. It is
        /// false whenever _eventCarInfo is null.
        /// </summary>
        private bool _isEventCar => _eventCarInfo?.Data.CarID == _data.CarInfos.Data.CarID;

        #region Constructor

        public BlueprintFinderPopup()
        {
            Name = "BlueprintFinderPopup";
        }

        #endregion Constructor

        /// <inheritdoc />
        public override void Show(PopupData data)
        {
            // Show expects data.Data to be a PopupBluprintFinderArgs with CarInfos set. Every step
            // after the cast dereferences it.
            base.Show(data);
            var r = base.Stage.World.GetRacingProgression();
            _data = data.Data as PopupBluprintFinderArgs;
            _blueprintAsset.SetContent(_data.CarInfos.Data);

            var cleaningWords = new[] { "COMMON", "RARE", "EPIC", "LEGENDARY" };
            // Maps rarity onto the word table, clamped at its last entry. CarRarity 2 gives Min(4,
            // 2) - 1 = 1, which is "RARE" and the key "menu.RARITY_RARE". CarRarity 6 gives Min(4,
            // 6) - 1 = 3, which is "LEGENDARY".
            var wordIndex = System.Math.Min(cleaningWords.Length, _data.CarInfos.Data.CarRarity) - 1;
            _blueprintRarity.Text = (Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_FINDER_RARITY", Game.Utils.LocStringExtensions.LocString("menu.RARITY_" + cleaningWords[wordIndex])));

            // Looks up the car's brand in the make table by Id, so the make shown is the brand's
            // caps name rather than a field on the car.
            var carMake = CarMakes.Table.Where(cm => cm.Id == _data.CarInfos.Data.BrandID.Data.Id).FirstOrDefault();
            _carMake.Text = Game.Utils.LocStringExtensions.LocString(carMake.NameCaps);
            _carName.Text = Game.Utils.LocStringExtensions.LocString(_data.CarInfos.Data.ShortName).ToLocalUpper();
            _carStarsDisplay.SetContent(_data.CarInfos);
            _carStarsDisplay.CenterStars();

            _carBitmap.Img = _data.CarInfos.Data.ImagePreviewPath;
            // Fixes the height at 68% of the car info box, then copies ScaleY into ScaleX to keep
            // the image's aspect ratio. X is computed afterwards so it uses the scaled width to
            // centre the image: with the 360-wide box, the image height is 250 * 0.68 = 170 and X
            // = 180 - width / 2.
            _carBitmap.Height = _carInfosContainer.AnchorBounds.Height * 0.68f;
            _carBitmap.ScaleX = _carBitmap.ScaleY;
            _carBitmap.X = _carInfosContainer.AnchorBounds.Width * 0.5f - _carBitmap.Width * 0.5f;

            // The power rating is rounded to an integer before it is localised, then followed by a
            // space and the localised PR suffix.
            _carPrLabel.Text = Game.Utils.LocStringExtensions.LocNumber((int)GameMath.Round(_data.CarInfos.Stats.ToPowerRating())) + " " + Game.Utils.LocStringExtensions.LocString("menu.PR");
            // A locked car is shown desaturated and at half opacity; an unlocked one gets its
            // colours and full opacity back, so a reused popup does not keep the locked look.
            if (!_data.CarInfos.IsUnlocked)
            {
                Utilities.Colorize.Desaturate(_carBitmap);
                _carInfosContainer.Alpha = 0.5f;
            }
            else
            {
                Utilities.Colorize.SetSaturation(_carBitmap, 1f);
                _carInfosContainer.Alpha = 1f;
            }

            if (_isEventCar)
            {
                _locationList = new List<RacingProgression.PotentialRewardForRace>();
                // Null entries are placeholders for the fixed rows that OnItemData fills. Index 0
                // becomes the research center row when the event is Completed or CoolOff.
                // Index 1 becomes the event hub row only when it is Completed. Changing these
                // conditions without changing OnItemData would shift the rows.
                if (_currentEvent.State == EventComponent.EEventState.Completed || _currentEvent.State == EventComponent.EEventState.CoolOff)
                    _locationList.Add(null);
                if (_currentEvent.State == EventComponent.EEventState.Completed)
                    _locationList.Add(null);
                // Keeps only races whose earned quantity differs from their potential quantity. A
                // race with 3 of 3 blueprints earned is dropped, and one with 1 of 3 stays.
                _locationList.AddRange(r.GetAllRacesForToken(_data.CarInfos.Data.BlueprintToken).Where(pr => pr.earnedQuantity != pr.potentialQuantity));

                // Setting ItemCount is what makes the list request rows through OnItemData. The
                // count includes the placeholder rows.
                _finderItemsList.ItemCount = _locationList.Count;
            }
            else if (_data.CarInfos.Data.Token.FilterType == Game.Data.Token.EFilterType.Parts && _data.CarInfos.Data.BlueprintToken.FilterFinder == string.Empty)
            {
                _canBeFound.Visible = _quantityLabel.Visible = _finderItemsList.Visible = false;
                CreateNoSourceContainer();
            }
            else
            {
                // One null placeholder at index 0, followed by the open races. OnItemData turns it
                // into a research center row when FilterFinder is empty, or a daily login row when
                // it is "DailyLogin".
                _locationList = new List<RacingProgression.PotentialRewardForRace>();
                _locationList.Add(null);
                _locationList.AddRange(r.GetAllRacesForToken(_data.CarInfos.Data.BlueprintToken).Where(pr => pr.earnedQuantity != pr.potentialQuantity));

                _finderItemsList.ItemCount = _locationList.Count;
            }

            // Restores the default blue style before the branches below, because the
            // unlock-available case switches to green. Without this reset, a popup that is shown
            // again would keep the green colour.
            _blueprintStateLabel.TextColor = 0xFFFFFF;
            _blueprintStateLabel.Filters = TextColors.LightBlueShadow;

            if (_data.CarInfos != null)
            {
                // Number of this blueprint token the player owns, compared below with the cost of
                // the next rank.
                int inv = Game.GameDll.World.GetInventoryProfile().GetToken(_data.CarInfos.Data.BlueprintToken.ID);
                int remainder = 0;
                // With an empty cost table, remainder stays 0 and the label reads unlock
                // available.
                if (_data.CarInfos.NextRankCostTable.Count > 0)
                {
                    // Blueprints still missing for the next rank. For example, a cost of 20 with
                    // 12 owned gives 8, and a cost of 20 with 25 owned gives -5.
                    remainder = _data.CarInfos.NextRankCostTable[0].Amount - inv;
                }
                if (remainder > 0)
                {
                    if (_data.CarInfos.IsUnlocked)
                    {
                        // More than 5 missing uses the ABOVE_5 text and 1 to 5 uses BELOW_5. With
                        // 8 missing the ABOVE_5 key is used, and with 3 missing BELOW_5. Locked
                        // cars get the _UNLOCK variants of the same keys.
                        _blueprintStateLabel.HtmlText = remainder > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5", remainder).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5", remainder).ToLocalUpper();
                    }
                    else
                    {
                        _blueprintStateLabel.HtmlText = remainder > 5 ? Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_ABOVE_5_UNLOCK", remainder).ToLocalUpper() : Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_REQUIRED_BELOW_5_UNLOCK", remainder).ToLocalUpper();
                    }
                }
                else
                {
                    // Zero or negative remainder means the player already owns enough blueprints,
                    // so the label turns green.
                    _blueprintStateLabel.TextColor = 0xBBFF00;
                    _blueprintStateLabel.Filters = TextColors.LightGreenShadow;
                    _blueprintStateLabel.HtmlText = Game.Utils.LocStringExtensions.LocString("menu.UNLOCK_AVAILABLE");
                }
            }
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            var lViewport = LocalViewport;
            // Black rectangle over the whole viewport at 30% opacity, which dims whatever lies
            // behind the popup.
            _blocker = new RectangleSprite(lViewport, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.3f;
            AddChild(_blocker);

            // Container covering the viewport below the HUD top bar. The window is centred in it,
            // so the popup centres in the space left under the bar rather than on the whole
            // screen.
            var mirror = new ContainerControl();
            mirror.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, lViewport.Width, lViewport.Height - Menus.HUD.HUD.topBarHeight);
            mirror.X = lViewport.X;
            mirror.Y = lViewport.Y + Menus.HUD.HUD.topBarHeight;
            // The container itself is excluded from touch handling, while its children are still
            // added normally.
            mirror.MouseEnabled = false;
            AddChild(mirror);

            _window = new TopBarWindow(1265, 750, Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_FINDER"), TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            _window.closeButton.TouchTap += OnClose;
            mirror.AddChild(_window);
            _window.closeButton.Name = "BlueprintFinderCloseButton";

            // The header must be created before the footer, because the footer reads _header's
            // width for the _canBeFound label. Both read _window.content, so both must come after
            // the window is built.
            CreateHeader();
            CreateFooter();
        }

       #region events

        /// <summary>
        /// Close button handler, which hides the popup.
        /// </summary>
        private void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            Hide();
        }
        #endregion

        private void CreateHeader()
        {
            _header = new ContainerControl();
            // Header band of 205 px across the full window content width, sitting 40 px below the
            // top of the content, on a half-transparent black background.
            _header.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, 205);
            _header.Y = 40;
            _window.content.AddChild(_header);
            var bg = new RectangleSprite(_header.AnchorBounds, Color32.Black, Color32.Black);
            bg.Alpha = 0.5f;
            _header.AddChild(bg);

            _blueprintAsset = new BigBlueprint();
            _blueprintAsset.Height = 255;
            _blueprintAsset.ScaleX = _blueprintAsset.ScaleY;
            _blueprintAsset.X = 40;
            // Given the first car of the table as placeholder content, so the asset has a size
            // before it is positioned. Show replaces this with the real car.
            _blueprintAsset.SetContent(Cars.Table.ElementAt(0));
            _header.AddChild(_blueprintAsset);
            // Centres the blueprint vertically on the header. Because 255 is taller than 205, Y =
            // 102.5 - 127.5 = -25, so the art spills 25 px above and below the band.
            _blueprintAsset.Y = _header.AnchorBounds.Height * 0.5f - _blueprintAsset.Height * 0.5f;

            _carMake = new TextBase();
            _carMake.Name = "_carMake";
            _carMake.FontName = "Raleway_SemiBoldItalic";
            _carMake.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _carMake.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _carMake.FontSize = 40;
            _carMake.TextColor = 0xFFFFFF;
            _carMake.Width = _header.AnchorBounds.Width;
            _carMake.Height = 50.0f;
            _carMake.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            // Placeholder text. Show overwrites this and the two similar placeholders below with
            // the real make, name and rarity.
            _carMake.Text = Game.Utils.LocStringExtensions.LocString("menu.TROPHY_PROGRESS");
            // Places the make just right of the scaled blueprint art, using its unscaled width
            // times its scale.
            _carMake.X = _blueprintAsset.AnchorBounds.Width * _blueprintAsset.ScaleX + 25;
            _carMake.Y = 40;
            _header.AddChild(_carMake);

            _carName = new TextBase();
            _carName.Name = "_carName";
            _carName.FontName = "Raleway_SemiBoldItalic";
            _carName.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _carName.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _carName.FontSize = 50;
            _carName.TextColor = 0xFFFFFF;
            _carName.Width = _header.AnchorBounds.Width;
            _carName.Height = 60.0f;
            _carName.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _carName.Text = Game.Utils.LocStringExtensions.LocString("menu.TROPHY_PROGRESS");
            _carName.X = _blueprintAsset.AnchorBounds.Width * _blueprintAsset.ScaleX + 20;
            // The name sits under the make, pulled up by 10 px so the two lines stay close
            // together.
            _carName.Y = _carMake.Y + _carMake.TextHeight - 10;
            _header.AddChild(_carName);

            _blueprintRarity = new TextBase();
            _blueprintRarity.Name = "_blueprintRarity";
            _blueprintRarity.FontName = "rajdhani_semibold";
            _blueprintRarity.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            _blueprintRarity.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _blueprintRarity.FontSize = 40;
            _blueprintRarity.TextColor = 0xB8F1FF;
            _blueprintRarity.Filters = TextColors.LightBlueShadow;
            _blueprintRarity.Width = _header.AnchorBounds.Width;
            _blueprintRarity.Height = 50.0f;
            _blueprintRarity.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _blueprintRarity.Text = Game.Utils.LocStringExtensions.LocString("menu.TROPHY_PROGRESS");
            // Spans the whole header width and is centred, shifted 30 px left of the header's
            // centre line.
            _blueprintRarity.X = -30;
            _blueprintRarity.Y = 35;
            _header.AddChild(_blueprintRarity);
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            // Footer of 380 px placed 20 px above the bottom of the window content.
            _footer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _window.content.AnchorBounds.Width, 380);
            _footer.Y = _window.content.AnchorBounds.Height - _footer.AnchorBounds.Height - 20;
            _window.content.AddChild(_footer);

            CreateLeftFooter();

            _rightFooter = new ContainerControl();
            // The right footer takes the content width minus 380 and is anchored right, so it sits
            // beside the 380-wide left footer without overlapping it.
            _rightFooter.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _footer.AnchorBounds.Width - 380, _footer.AnchorBounds.Height);
            _rightFooter.AnchorReference = AnchorReference.Parent;
            _rightFooter.HAnchor = HorizontalAnchor.RIGHT;
            _rightFooter.VAnchor = VerticalAnchor.CENTER;
            _footer.AddChild(_rightFooter);

            // The list needs _rightFooter's bounds, so it is built only after the right footer
            // exists.
            CreateList();

            _canBeFound = new TextBase();
            _canBeFound.Name = "_canBeFound";
            _canBeFound.FontName = "rajdhani_semibold";
            _canBeFound.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _canBeFound.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _canBeFound.FontSize = 30;
            _canBeFound.TextColor = 0x4186C7;
            _canBeFound.Width = _header.AnchorBounds.Width;
            _canBeFound.Height = 50.0f;
            _canBeFound.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _canBeFound.Text = Game.Utils.LocStringExtensions.LocString("menu.CAN_BE_FOUND");
            _rightFooter.AddChild(_canBeFound);

            _quantityLabel = new TextBase();
            _quantityLabel.Name = "_quantityLabel";
            _quantityLabel.FontName = "rajdhani_semibold";
            _quantityLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Right;
            _quantityLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _quantityLabel.FontSize = 30;
            _quantityLabel.TextColor = 0x4186C7;
            _quantityLabel.Width = 150;
            _quantityLabel.Height = 50.0f;
            _quantityLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _quantityLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.QUANTITY_CAPS");
            // Right-aligned column title with a width of 150, so its right edge lands at X = 640
            // in the right footer.
            _quantityLabel.X = 490;
            _rightFooter.AddChild(_quantityLabel);
        }

        private void CreateLeftFooter()
        {
            _leftFooter = new ContainerControl();
            _leftFooter.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 380, _footer.AnchorBounds.Height);
            _leftFooter.AnchorReference = AnchorReference.Parent;
            _leftFooter.HAnchor = HorizontalAnchor.LEFT;
            _leftFooter.VAnchor = VerticalAnchor.CENTER;
            _footer.AddChild(_leftFooter);

            _carInfosContainer = new ContainerControl();
            // Car info box that is 20 px narrower than the left footer (360 wide), 250 high,
            // placed 20 px down.
            _carInfosContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _leftFooter.AnchorBounds.Width - 20, 250);
            _carInfosContainer.Y = 20;
            _leftFooter.AddChild(_carInfosContainer);

            // The stars take the top 12% of the box, which is 30 px, and the car image starts
            // right below them.
            _carStarsDisplay = new CarStarDisplay(_carInfosContainer.AnchorBounds.Width, _carInfosContainer.AnchorBounds.Height * 0.12f);
            _carInfosContainer.AddChild(_carStarsDisplay);

            _carBitmap = new BitmapBase();
            _carBitmap.Y = _carStarsDisplay.AnchorBounds.Height;
            _carInfosContainer.AddChild(_carBitmap);

            _carPrLabel = new TextBase();
            _carPrLabel.Height = _carInfosContainer.AnchorBounds.Height * 0.2f;
            _carPrLabel.Width = _carInfosContainer.AnchorBounds.Width;
            // The PR label is 20% of the box height (50 px), placed at Y = 250 - 50 - 10 = 190,
            // near the bottom of the box.
            _carPrLabel.Y = _carInfosContainer.AnchorBounds.Height - _carPrLabel.Height - 10;
            _carPrLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Right;
            _carPrLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _carPrLabel.FontName = "rajdhani_semibold";
            _carPrLabel.FontSize = 32;
            _carPrLabel.TextColor = 0xD9E9F6;
            _carPrLabel.Filters = TextColors.BlueShadow;
            // Placeholder value. Show replaces it with the car's power rating.
            _carPrLabel.Text = "9999 PR";
            _carInfosContainer.AddChild(_carPrLabel);

            _blueprintState = new ContainerControl();
            _blueprintState.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _leftFooter.AnchorBounds.Width - 20, 110);
            // Blueprint state box placed at Y 260, so with its height of 110 it ends at 370,
            // inside the 380-high footer.
            _blueprintState.Y = 260;
            _leftFooter.AddChild(_blueprintState);

            var bg = new RectangleSprite(_blueprintState.AnchorBounds, Color32.Black, Color32.Black);
            bg.Alpha = 0.3f;
            _blueprintState.AddChild(bg);

            _blueprintStateLabel = new TextBase();
            _blueprintStateLabel.Name = "_blueprintStateLabel";
            _blueprintStateLabel.FontName = "rajdhani_semibold";
            _blueprintStateLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Left;
            _blueprintStateLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _blueprintStateLabel.FontSize = 25;
            _blueprintStateLabel.TextColor = 0x4186C7;
            _blueprintStateLabel.Width = _blueprintState.AnchorBounds.Width - 15;
            _blueprintStateLabel.Filters = TextColors.LightBlueShadow;
            // The style sheet applies to the HtmlText that Show writes, which holds the
            // missing-blueprint count. Multiline lets that text wrap inside the 110-high box.
            _blueprintStateLabel.StyleSheet = TextColors.GetBlueprintQuantityStyleSheet(30);
            _blueprintStateLabel.Height = _blueprintState.AnchorBounds.Height;
            _blueprintStateLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _blueprintStateLabel.Multiline = true;
            _blueprintStateLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.QUANTITY_CAPS");
            _blueprintStateLabel.X = 20;
            _blueprintState.AddChild(_blueprintStateLabel);
        }

        private void CreateList()
        {
            var layout = new VerticalLayout();
            layout.HSpacing = 0;
            layout.VSpacing = 0;
            layout.HAnchor = HorizontalAnchor.CENTER;
            layout.VAnchor = VerticalAnchor.TOP;

            // Leaves 45 px at the top of the right footer for the column titles. The mask and the
            // list both start at that offset and are 45 px shorter, so they end at the footer's
            // bottom.
            int localYSpacing = 45;
            var innerBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _rightFooter.AnchorBounds.Width, _rightFooter.AnchorBounds.Height - localYSpacing);
            var outerBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _rightFooter.AnchorBounds.Width, _rightFooter.AnchorBounds.Height - localYSpacing);

            // Clipping mask for the list. Rows scrolled outside this rectangle are not drawn.
            var sMask = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _rightFooter.AnchorBounds.Width, _rightFooter.AnchorBounds.Height - localYSpacing), Color32.Black, Color32.Black);
            sMask.Y = localYSpacing;
            sMask.MouseEnabled = sMask.MouseChildren = false;
            _rightFooter.AddChild(sMask);

            // Each row is a BlueprintFinderView that the list creates. Rows are filled through the
            // ItemData event, so OnItemData must fully set each view it receives.
            _finderItemsList = new ScrollingList(typeof(BlueprintFinderView));
            _finderItemsList.Layout = layout;
            _finderItemsList.InnerBounds = innerBounds;
            _finderItemsList.OuterBounds = outerBounds;
            _finderItemsList.Mask = sMask;
            _finderItemsList.ItemData += OnItemData;
            _finderItemsList.Y = localYSpacing;
            _rightFooter.AddChild(_finderItemsList);

            // An almost invisible rectangle put behind every row at child index 0. It gives the
            // list a child covering the whole visible area, however few rows there are.
            var sea = new RectangleSprite(new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, _rightFooter.AnchorBounds.Width, _rightFooter.AnchorBounds.Height - localYSpacing), Color32.Black, Color32.Black);
            sea.Alpha = 0.00001f;
            _finderItemsList.AddChildAt(sea, 0);
        }

        private void CreateNoSourceContainer()
        {
            _noSourceContainer = new ContainerControl();
            // Fills the right footer in place of the hidden list. It holds a warning icon and the
            // not-available text.
            _noSourceContainer.AnchorBounds = _rightFooter.AnchorBounds;
            _rightFooter.AddChild(_noSourceContainer);

            _warningIco = new BitmapBase();
            _warningIco.Img = "Menus/assets/png/" + friends.icon_careful_facebook;
            // The icon is 65% of the container's height, keeps its aspect ratio by copying ScaleY
            // into ScaleX, and is centred horizontally.
            _warningIco.Height = _noSourceContainer.AnchorBounds.Height * 0.65f;
            _warningIco.ScaleX = _warningIco.ScaleY;
            _warningIco.X = _noSourceContainer.AnchorBounds.Width * 0.5f - _warningIco.Width * 0.5f;
            _noSourceContainer.AddChild(_warningIco);

            _noSourceWarningLabel = new TextBase();
            _noSourceWarningLabel.FontName = "rajdhani_semibold";
            _noSourceWarningLabel.FontSize = 35;
            _noSourceWarningLabel.TextColor = 0xB8F1FF;
            _noSourceWarningLabel.Filters = TextColors.BlueShadow;
            _noSourceWarningLabel.Multiline = true;
            _noSourceWarningLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.Middle;
            _noSourceWarningLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Right;
            // The text box is 60% of the container's width and 25% of its height, centred
            // horizontally and placed directly under the icon. With a 380 px container, the icon
            // takes 247 px and the text ends at 342.
            _noSourceWarningLabel.Width = _noSourceContainer.AnchorBounds.Width * 0.6f;
            _noSourceWarningLabel.Height = _noSourceContainer.AnchorBounds.Height * 0.25f;
            _noSourceWarningLabel.Text = Game.Utils.LocStringExtensions.LocString("menu.BLUEPRINT_NOT_AVAILABLE");
            _noSourceWarningLabel.X = _noSourceContainer.AnchorBounds.Width * 0.5f - _noSourceWarningLabel.Width * 0.5f;
            _noSourceWarningLabel.Y = _warningIco.Height;
            _noSourceContainer.AddChild(_noSourceWarningLabel);
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // Bound per row: the list passes the row's index and the view that shows it. Each
            // branch sets that view's content from _locationList at the same index.
            var v = e.DisplayItem as BlueprintFinderView;

            // Event car placeholders. Index 0 and index 1 match the conditions under which Show
            // added them. The car is set on the view in either case.
            if (_locationList[e.ItemIndex] == null && _isEventCar)
            {
                if (e.ItemIndex == 0 && (_currentEvent.State == EventComponent.EEventState.Completed || _currentEvent.State == EventComponent.EEventState.CoolOff))
                {
                    v.SetResearchCenterEntry();
                }
                else if (e.ItemIndex == 1 && _currentEvent.State == EventComponent.EEventState.Completed)
                {
                    v.SetEventHubEntry(_currentEvent);
                }
                v.SetCar(_data.CarInfos.Data);
            }
            else if (_locationList[e.ItemIndex] == null && _data.CarInfos.Data.BlueprintToken.FilterFinder == string.Empty)
            {
                v.SetResearchCenterEntry();
                v.SetCar(_data.CarInfos.Data);
            }
            else if (_locationList[e.ItemIndex] == null && _data.CarInfos.Data.BlueprintToken.FilterFinder == "DailyLogin")
            {
                v.SetDailyLoginEntry();
                v.SetCar(_data.CarInfos.Data);
            }
            else
            {
                // Any non-null entry is a race reward that is still open, shown with the car it
                // belongs to.
                v.SetContent(_locationList[e.ItemIndex], _data.CarInfos.Data);
            }
        }
    }
}
