/*
 * Builds and fills a modal popup that offers one car stat upgrade and shows its token cost, the
 * stat gain and the power rating gain. ElementsSetup builds the control tree once: a dimming
 * blocker, a title window, a middle area with the token box and stats box, and a footer with the
 * hint text and the install button. Show must run before any handler that reads _data. Each Show
 * reads the player's token count, restyles the cost display, picks the stat to show from the args'
 * Index, enables or greys the button, and tells the tutorial interaction that the popup is shown.
 * Closing clears that tutorial registration, and upgrading pays through player progression. The
 * IFastAccess members and the static token map let every field be read or written by number.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Game;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Aspects;

namespace UserInterface.Popups.CarUpgrade
{
    /// <summary>
    /// Popup whose layout is built once in ElementsSetup and whose contents are refilled on each
    /// Show; the IFastAccess members expose its 22 instance fields by numeric token.
    /// </summary>
    public class CarUpgradePopup : PopupBase, IFastAccess
    {
        /// <summary>
        /// Full-viewport dimmer behind the window; a tap on it closes the popup like the close
        /// button does.
        /// </summary>
        RectangleSprite _blocker;
        TopBarWindow _window;
        ContainerControl _middleContainer;
        /// <summary>
        /// Requirement caption drawn inside the skewed slash box at the top of the middle area.
        /// </summary>
        TextBase _requirementLabel;
        ContainerControl _statsBox;
        /// <summary>
        /// The stat row is _statsValue, then _statsValueAdded placed just right of it by Show, with
        /// _statsLabel on the row below; the power rating row below that follows the same pattern.
        /// </summary>
        TextBase _statsValue;
        TextBase _statsValueAdded;
        TextBase _statsLabel;
        TextBase _prValue;
        TextBase _prValueAdded;
        TextBase _prLabel;

        /// <summary>
        /// The token cost display: the token icon, a "have/need" count, a find icon that appears
        /// only when short, and a tooltip zone over the whole box.
        /// </summary>
        ContainerControl _tokenBox;
        TextBase _tokenQuantity;
        BitmapBase _tokenIco;
        ToolTipHitZone _tokenToolTip;
        BitmapBase _findIco;

        ContainerControl _footer;
        /// <summary>
        /// Container for the two insufficient-resource texts; Show makes it visible only when the
        /// player holds fewer tokens than needed.
        /// </summary>
        ContainerControl _hintBox;
        TextBase _insufficientRessourceLabel;
        TextBase _insufficientRessourceHint;
        FancyButton _upgradeButton;

        /// <summary>
        /// Args of the latest Show. OnClose and OnUpgrade read it, so they need Show to have run
        /// first.
        /// </summary>
        CarUpgradePopupArgs _data;
        /// <summary>
        /// Height shared by the footer and by the middle container, which subtracts it so the two
        /// areas do not overlap.
        /// </summary>
        const float _footerHeigth = 150;

        /// <summary>
        /// This is the shared, lazily created lookup from field keys to fast access tokens, filled
        /// by GetCarUpgradePopupFastToken.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap;

        public CarUpgradePopup()
        {
            // Uses the runtime type's name, so a subclass gets its own name and not this class's
            // name.
            Name = GetType().Name;
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            // Expects PopupData.Data to be a CarUpgradePopupArgs; with any other type the `as`
            // cast yields null and the next line throws.
            _data = data.Data as CarUpgradePopupArgs;

            // Power rating before the upgrade, taken from the current stats converted to their
            // power rating form.
            float prBefore = _data.CarStats.ToPowerRatingStats().ToPowerRating();
            // The `as` cast expects ToPowerRatingStats to return a CarPowerRatings; the upgrade
            // deltas are then added to that copy to get the rating after the upgrade.
            CarPowerRatings newCarStats = _data.CarStats.ToPowerRatingStats() as CarPowerRatings;
            newCarStats = newCarStats.Add(_data.NewCarStats);
            float prAfter = newCarStats.ToPowerRating();
            _prValue.Text = ((int)GameMath.Round(prBefore)).LocNumber();
            // Both ratings are rounded to whole numbers before subtracting, so the shown gain is
            // the difference of the two displayed integers, with the localized power rating suffix
            // appended.
            _prValueAdded.Text = "+" + (((int)GameMath.Round(prAfter) - (int)GameMath.Round(prBefore)).LocNumber()) + "menu.PR".LocString();

            // Replaces the stored stats with their power rating form, so the stat switch below
            // reads values in that form.
            _data.CarStats = _data.CarStats.ToPowerRatingStats();

            // Centres the value and gain pair as one unit with a 10 px gap. For example, text
            // widths 80 and 60 give prWidth 150; in the 330 wide stats box _prValue.X is 165 - 75
            // = 90 and _prValueAdded.X is 90 + 80 + 10 = 180.
            int prWidth = (int)_prValue.TextWidth + 10 + (int)_prValueAdded.TextWidth;
            _prValue.X = _statsBox.AnchorBounds.Width * 0.5f - prWidth * 0.5f;
            _prValueAdded.X = _prValue.X + _prValue.TextWidth + 10;

            ////TOKENS
            var inventory = ProfileComponentsExtension.GetInventoryProfile(GameDll.World);
            // Player's current count of the required token, looked up by the token's ID in the
            // inventory profile.
            int funds = inventory.GetToken(_data.Token.Token.ID);
            // Shown as "have/need", for example "1/3" when one of three tokens is held.
            _tokenQuantity.Text = funds + "/" + _data.Token.Amount;
            // Puts the find icon to the left of the count text. For example, with box width 200,
            // icon width 35 and text width 60, X is 200 - 35 - 60 - 10 = 95.
            _findIco.X = _tokenBox.AnchorBounds.Width - _findIco.Width - _tokenQuantity.TextWidth - 10;

            // Holding exactly the required amount counts as enough, so the hint box and find icon
            // show only when funds are strictly below Amount.
            _hintBox.Visible = _findIco.Visible = _data.Token.Amount > funds;

            if (_data.IsEvent && funds < _data.Token.Amount)
            {
                _upgradeButton.interactable = false;
            }

            // Reuses the visibility just set as the shortage flag: red text and a faded icon when
            // short, green text and a full-opacity icon otherwise.
            if (_findIco.Visible)
            {
                _tokenQuantity.Filters = TextColors.RedShadow;
                _tokenQuantity.TextColor = TextColors.BasicRed;
                _tokenIco.Alpha = 0.7f;
            }
            else
            {
                _tokenQuantity.Filters = TextColors.None;
                _tokenQuantity.TextColor = TextColors.BasicGreen;
                _tokenIco.Alpha = 1;
            }

            // A new tooltip data object is made on every Show, so the tooltip always describes the
            // token of the current args.
            _tokenToolTip.TooltipData = new Components.Info.TokenToolTipData(_data.Token.Token);
            _tokenToolTip.TooltipData.ShowDesc = true;

            _tokenIco.Img = _data.Token.Token.ProductionWheelIcon;
            // Fits the icon to the box height, then copies the vertical scale to the horizontal
            // one to keep its aspect ratio before centring it in the 200 by 200 box.
            _tokenIco.Height = _tokenBox.AnchorBounds.Height;
            _tokenIco.ScaleX = _tokenIco.ScaleY;
            _tokenIco.X = _tokenBox.AnchorBounds.Width * 0.5f - _tokenIco.Width * 0.5f;
            _tokenIco.Y = _tokenBox.AnchorBounds.Height * 0.5f - _tokenIco.Height * 0.5f;


            ////STATS
            int value = 0;
            int valueAdded = 0;
            // Index picks the stat: 0 acceleration, 1 top speed, 2 grip, 3 braking. Each case
            // rounds the current value and the value plus the delta, shows the difference as the
            // gain, and sets the window title from the stat's localized name.
            switch (_data.Index)
            {
                case 0:
                    value = (int)GameMath.Round(_data.CarStats.Acceleration);
                    _statsValue.Text = value.ToString();
                    _statsLabel.Text = ("menu.ACCELERATION").LocString();
                    valueAdded = (int)GameMath.Round(_data.CarStats.Acceleration + _data.NewCarStats.Acceleration);
                    _statsValueAdded.Text = "+" + (valueAdded - value);

                    _window.SetTitle(("menu.CAR_UPGRADE_POPUP_TITLE").LocString(("menu.ACCELERATION").LocString()));
                    break;
                case 1:
                    _statsValue.Text = ((int)GameMath.Round(_data.CarStats.TopSpeed)).ToString();
                    _statsLabel.Text = ("menu.TOP_SPEED").LocString();
                    valueAdded = (int)GameMath.Round(_data.CarStats.TopSpeed + _data.NewCarStats.TopSpeed);
                    _statsValueAdded.Text = "+" + (((int)GameMath.Round(valueAdded) - (int)GameMath.Round(_data.CarStats.TopSpeed)));

                    _window.SetTitle(("menu.CAR_UPGRADE_POPUP_TITLE").LocString(("menu.TOP_SPEED").LocString()));
                    break;
                case 2:
                    _statsValue.Text = ((int)GameMath.Round(_data.CarStats.Grip)).ToString();
                    _statsLabel.Text = ("menu.GRIP").LocString();
                    valueAdded = (int)GameMath.Round(_data.CarStats.Grip + _data.NewCarStats.Grip);
                    _statsValueAdded.Text = "+" + (((int)GameMath.Round(valueAdded) - (int)GameMath.Round(_data.CarStats.Grip)));

                    _window.SetTitle(("menu.CAR_UPGRADE_POPUP_TITLE").LocString(("menu.GRIP").LocString()));
                    break;
                case 3:
                    _statsValue.Text = ((int)GameMath.Round(_data.CarStats.Braking)).ToString();
                    _statsLabel.Text = ("menu.BRAKING").LocString();
                    valueAdded = (int)GameMath.Round(_data.CarStats.Braking + _data.NewCarStats.Braking);
                    _statsValueAdded.Text = "+" + (((int)GameMath.Round(valueAdded) - (int)GameMath.Round(_data.CarStats.Braking)));

                    _window.SetTitle(("menu.CAR_UPGRADE_POPUP_TITLE").LocString(("menu.BRAKING").LocString()));
                    break;
                // Any other Index shows acceleration as well, but truncates with an int cast and
                // shows the delta itself as the gain instead of a difference of rounded values.
                default:
                    _statsValue.Text = ((int)_data.CarStats.Acceleration).ToString();
                    _statsLabel.Text = ("menu.ACCELERATION").LocString();
                    _statsValueAdded.Text = "+" + ((int)_data.NewCarStats.Acceleration).ToString();

                    _window.SetTitle(("menu.CAR_UPGRADE_POPUP_TITLE").LocString(("menu.ACCELERATION").LocString()));
                    break;
            }

            // Resets the colour transform and saturation first, so a grey look left by an earlier
            // Show on this instance does not persist into this one.
            _upgradeButton.ClearColorTransform();
            _upgradeButton.SetSaturation(1);
            // The button takes input when the token can be bought or the player already holds at
            // least Amount; both interactable and MouseEnabled get the same value.
            _upgradeButton.interactable = _upgradeButton.MouseEnabled = 
                _data.Token.Token.CanBeBought || !(funds < _data.Token.Amount);
            if (!_upgradeButton.interactable)
            {
                // When the button takes no input it is also desaturated and tinted so it reads as
                // disabled.
                _upgradeButton.Desaturate();
                _upgradeButton.Tint(0, 0.5f);
            }

            // Same centring as the power rating row, applied after the switch has set the stat
            // texts so their widths are final.
            int statsWidth = (int)_statsValue.TextWidth + 10 + (int)_statsValueAdded.TextWidth;
            _statsValue.X = _statsBox.AnchorBounds.Width * 0.5f - statsWidth * 0.5f;
            _statsValueAdded.X = _statsValue.X + _statsValue.TextWidth + 10;

            // Tutorial
            _data.Interaction.RegisterControl<FancyButton>(MenusTypes.CarUpgradePopup_UpgradeButton, _upgradeButton);
            _data.Interaction.StateChanged(MenusTypes.CarUpgradePopup, MenuInteractions.MenuStates.Shown);
        }

        protected override void AddBaseEventListeners()
        {
            // Subscribes to redirection so the popup hides whenever a redirection fires while it
            // is listening; the removal below must mirror this add so the handler does not stay
            // attached after the listeners are removed.
            base.AddBaseEventListeners();

            Redirector.OnRedirection += OnRedirect;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();

            Redirector.OnRedirection -= OnRedirect;
        }

        void OnRedirect()
        {
            Hide();
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            // The local viewport gives the blocker its full size and gives the window container
            // its origin.
            Rectangle r = LocalViewport;

            _blocker = new RectangleSprite(r, Color32.Black, Color32.Black, 1, -1, -1);
            _blocker.Alpha = 0.4f;
            AddChild(_blocker);
            _blocker.TouchTap += OnClose;

            ContainerControl container = new ContainerControl();
            // The window container starts below the HUD top bar and is shortened by the bar's
            // height, so the centred window is centred in the space under the bar; it takes no
            // mouse input itself.
            container.AnchorBounds = new Rectangle(0, 0, r.Width, r.Height - HUD.topBarHeight);
            container.X = r.X;
            container.Y = r.Y + HUD.topBarHeight;
            container.MouseEnabled = false;
            AddChild(container);

            // Window of 960 by 565 with a title that Show replaces, since every branch of Show's
            // switch calls SetTitle.
            _window = new TopBarWindow(960, 565, "menu.CAR_UPGRADE_POPUP_TITLE".LocString("HIT AND RUN"), TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            container.AddChild(_window);
            _window.closeButton.TouchTap += OnClose;
            _window.closeButton.Name = "CarUpgradePopupCloseButton";

            // Both builders add to _window.content, so the window must exist first; CreateMiddle
            // also runs the token and stats box builders.
            CreateMiddle();
            CreateFooter();
        }

        void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // Clears the tutorial registration made in Show and reports the Hidden state before
            // hiding.
            _data.Interaction.ClearRegisteredControl(MenusTypes.CarUpgradePopup_UpgradeButton);
            _data.Interaction.StateChanged(MenusTypes.CarUpgradePopup, MenuInteractions.MenuStates.Hidden);
            Hide();
        }

        void CreateMiddle()
        {
            _middleContainer = new ContainerControl();
            // Leaves 40 px at the top and _footerHeigth at the bottom, then moves the container
            // down by those 40 px.
            _middleContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - 40 - _footerHeigth);
            _middleContainer.Y = 40;
            _window.content.AddChild(_middleContainer);

            BitmapBase sep = new BitmapBase();
            sep.Img = "Menus/assets/png/" + upgrade.upgrade_popup_separator;
            // The separator is 20 px wider than the middle area and shifted 10 px left, so it
            // overhangs each side by 10 px; its vertical scale follows the horizontal one.
            sep.Width = _middleContainer.AnchorBounds.Width + 20;
            sep.ScaleY = sep.ScaleX;
            sep.X = -10;
            _middleContainer.AddChild(sep);

            //slash box
            ContainerControl middleSlashBox = new ContainerControl();
            middleSlashBox.AnchorBounds = new Rectangle(0, 0, 425, 75);
            // The 425 by 75 slash box sits 20 px above the middle area's top edge.
            middleSlashBox.Y = -20;
            _middleContainer.AddChild(middleSlashBox);

            // The skewed shape is shifted left by the same 17 passed to its constructor and is
            // masked by a black rectangle matching the box, so it is clipped to the box bounds.
            SkewedMask mask = new SkewedMask(middleSlashBox.AnchorBounds.Width, middleSlashBox.AnchorBounds.Height, 17);
            mask.Alpha = 0.7f;
            mask.X = -17;
            middleSlashBox.AddChild(mask);
            RectangleSprite maskSprite = new RectangleSprite(middleSlashBox.AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            middleSlashBox.AddChild(maskSprite);
            mask.Mask = maskSprite;

            _requirementLabel = new TextBase();
            _requirementLabel.Name = "_requirementLabel";
            _requirementLabel.FontSize = 40;
            _requirementLabel.Width = middleSlashBox.AnchorBounds.Width;
            _requirementLabel.Height = middleSlashBox.AnchorBounds.Height;
            _requirementLabel.FontName = "rajdhani_semibold";
            _requirementLabel.Filters = TextColors.BlueShadow;
            _requirementLabel.TextColor = TextColors.BasicWhite;
            _requirementLabel.Align = TextFormatAlign.Right;
            _requirementLabel.VAlign = TextFormatVAlign.Middle;
            _requirementLabel.MouseEnabled = false;
            _requirementLabel.Text = "menu.UPGRADE_REQUIREMENT".LocString();
            middleSlashBox.AddChild(_requirementLabel);

            // Both boxes position themselves from _middleContainer's bounds, so they must be built
            // after it is sized.
            CreateTokenBox();
            CreateStatsBox();
        }

        void CreateStatsBox()
        {
            _statsBox = new ContainerControl();
            // A 330 by 250 box placed 85 px in from the right edge of the middle area and centred
            // vertically in it.
            _statsBox.AnchorBounds = new Rectangle(0, 0, 330, 250);
            _statsBox.X = _middleContainer.AnchorBounds.Width - _statsBox.AnchorBounds.Width - 85;
            _statsBox.Y = _middleContainer.AnchorBounds.Height * 0.5f - _statsBox.AnchorBounds.Height * 0.5f;
            _middleContainer.AddChild(_statsBox);

            _statsValue = new TextBase();
            _statsValue.Name = "_statsValue";
            _statsValue.FontSize = 50;
            _statsValue.Width = _statsBox.AnchorBounds.Width;
            _statsValue.Height = 60;
            _statsValue.FontName = "rajdhani_semibold";
            _statsValue.Filters = TextColors.BlueShadow;
            _statsValue.TextColor = TextColors.BasicWhite;
            _statsValue.Align = TextFormatAlign.Left;
            _statsValue.VAlign = TextFormatVAlign.Middle;
            _statsValue.MouseEnabled = false;
            // Placeholder texts on these fields are overwritten by Show before the popup is
            // visible.
            _statsValue.Text = "menu.UPDATE_REQUIREMENT".LocString();
            _statsBox.AddChild(_statsValue);

            _statsValueAdded = new TextBase();
            _statsValueAdded.Name = "_statsValueAdded";
            _statsValueAdded.FontSize = 45;
            _statsValueAdded.Width = _statsBox.AnchorBounds.Width;
            _statsValueAdded.Height = 60;
            _statsValueAdded.FontName = "rajdhani_semibold";
            _statsValueAdded.Filters = TextColors.LightGreenShadow;
            _statsValueAdded.TextColor = TextColors.BasicGreen;
            _statsValueAdded.Align = TextFormatAlign.Left;
            _statsValueAdded.VAlign = TextFormatVAlign.Middle;
            _statsValueAdded.MouseEnabled = false;
            _statsValueAdded.Text = "menu.UPDATE_REQUIREMENT".LocString();
            _statsBox.AddChild(_statsValueAdded);

            _statsLabel = new TextBase();
            _statsLabel.Name = "_statsLabel";
            _statsLabel.FontSize = 35;
            _statsLabel.Width = _statsBox.AnchorBounds.Width;
            _statsLabel.Height = 60;
            _statsLabel.FontName = "rajdhani_semibold";
            _statsLabel.Filters = TextColors.BlueShadow;
            _statsLabel.TextColor = TextColors.BasicWhite;
            _statsLabel.Align = TextFormatAlign.Right;
            _statsLabel.VAlign = TextFormatVAlign.Middle;
            _statsLabel.MouseEnabled = false;
            _statsLabel.Text = "menu.UPDATE_REQUIREMENT".LocString();
            _statsBox.AddChild(_statsLabel);
            // Vertical stack: the value row at Y 0, its label at 65, the power rating row at 65 +
            // 60 + 20 = 145, and the power rating label at 145 + 65 = 210.
            _statsLabel.Y = _statsValueAdded.Height + 5;

            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontSize = 50;
            _prValue.Width = _statsBox.AnchorBounds.Width;
            _prValue.Height = 60;
            _prValue.FontName = "rajdhani_semibold";
            _prValue.Filters = TextColors.BlueShadow;
            _prValue.TextColor = TextColors.BasicWhite;
            _prValue.Align = TextFormatAlign.Left;
            _prValue.VAlign = TextFormatVAlign.Middle;
            _prValue.MouseEnabled = false;
            _prValue.Text = "menu.UPDATE_REQUIREMENT".LocString();
            _statsBox.AddChild(_prValue);


            _prValueAdded = new TextBase();
            _prValueAdded.Name = "_prValueAdded";
            _prValueAdded.FontSize = 45;
            _prValueAdded.Width = _statsBox.AnchorBounds.Width;
            _prValueAdded.Height = 60;
            _prValueAdded.FontName = "rajdhani_semibold";
            _prValueAdded.Filters = TextColors.LightGreenShadow;
            _prValueAdded.TextColor = TextColors.BasicGreen;
            _prValueAdded.Align = TextFormatAlign.Left;
            _prValueAdded.VAlign = TextFormatVAlign.Middle;
            _prValueAdded.MouseEnabled = false;
            _prValueAdded.Text = "menu.UPDATE_REQUIREMENT".LocString();
            _statsBox.AddChild(_prValueAdded);
            // Value and gain share one Y; their X positions are set in Show once the text widths
            // are known.
            _prValueAdded.Y = _prValue.Y = _statsLabel.Y + _statsLabel.Height + 20;

            _prLabel = new TextBase();
            _prLabel.Name = "_prLabel";
            _prLabel.FontSize = 35;
            _prLabel.Width = _statsBox.AnchorBounds.Width;
            _prLabel.Height = 60;
            _prLabel.FontName = "rajdhani_semibold";
            _prLabel.Filters = TextColors.BlueShadow;
            _prLabel.TextColor = TextColors.BasicWhite;
            _prLabel.Align = TextFormatAlign.Right;
            _prLabel.VAlign = TextFormatVAlign.Middle;
            _prLabel.MouseEnabled = false;
            _prLabel.Text = "menu.POWER_RATING".LocString();
            _statsBox.AddChild(_prLabel);
            _prLabel.Y = _prValue.Y + _prValue.Height + 5;
        }

        void CreateTokenBox()
        {
            _tokenBox = new ContainerControl();
            // A 200 by 200 box placed 140 px from the left and centred vertically, then moved 15
            // px down.
            _tokenBox.AnchorBounds = new Rectangle(0, 0, 200, 200);
            _tokenBox.X = 140;
            _tokenBox.Y = _middleContainer.AnchorBounds.Height * 0.5f - _tokenBox.AnchorBounds.Height * 0.5f + 15;
            _middleContainer.AddChild(_tokenBox);

            _tokenIco = new BitmapBase();
            // Starts faded; Show sets the final alpha from the player's funds.
            _tokenIco.Alpha = 0.7f;
            _tokenBox.AddChild(_tokenIco);

            _findIco = new BitmapBase();
            _findIco.Img = "Menus/assets/png/" + common.icon_find;
            _findIco.Width = 35;
            // Width fixed at 35 with the vertical scale copied from the horizontal one, so the
            // icon keeps its aspect; its bottom sits 5 px above the box bottom.
            _findIco.ScaleY = _findIco.ScaleX;
            _findIco.Alpha = 0.7f;
            _findIco.Tint(0xffffff);
            _findIco.Y = _tokenBox.AnchorBounds.Height - _findIco.Height - 5;
            _tokenBox.AddChild(_findIco);

            _tokenQuantity = new TextBase();
            _tokenQuantity.Name = "_tokenQuantity";
            _tokenQuantity.FontSize = 55;
            // The count text is as tall as the find icon and bottom aligned, and its Y puts its
            // bottom edge 5 px below the box bottom.
            _tokenQuantity.Height = _findIco.Height;
            _tokenQuantity.Width = _tokenBox.AnchorBounds.Width;
            _tokenQuantity.FontName = "rajdhani_semibold";
            _tokenQuantity.AntiSpillType = AntiSpillType.None;
            _tokenQuantity.TextColor = TextColors.BasicRed;
            _tokenQuantity.Align = TextFormatAlign.Center;
            _tokenQuantity.VAlign = TextFormatVAlign.Bottom;
            _tokenQuantity.MouseEnabled = false;
            _tokenQuantity.Text = "0/2";
            _tokenBox.AddChild(_tokenQuantity);
            _tokenQuantity.Y = _tokenBox.AnchorBounds.Height - _tokenQuantity.Height + 5;

            // Hit zone the size of the whole token box, added last among the box's children; Show
            // supplies its tooltip data.
            _tokenToolTip = new ToolTipHitZone(_tokenBox.AnchorBounds.Width, _tokenBox.AnchorBounds.Height);
            _tokenBox.AddChild(_tokenToolTip);
        }

        void CreateFooter()
        {
            _footer = new ContainerControl();
            // Fixed-height footer anchored to the bottom centre of the window content.
            _footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeigth);
            _footer.AnchorReference = AnchorReference.Parent;
            _footer.HAnchor = HorizontalAnchor.Center;
            _footer.VAnchor = VerticalAnchor.Bottom;
            _footer.Padding = new Borders(0, 0, 0, 0);
            _window.content.AddChild(_footer);

            _hintBox = new ContainerControl();
            // The hint box is 435 px narrower than the footer, which leaves room for the 415 px
            // button plus its 20 px right margin.
            _hintBox.AnchorBounds = new Rectangle(0, 0, _footer.AnchorBounds.Width - 435, 90);
            _hintBox.X = 20;
            _hintBox.Y = 50;
            _footer.AddChild(_hintBox);

            _insufficientRessourceLabel = new TextBase();
            _insufficientRessourceLabel.Name = "_insufficientRessourceLabel";
            _insufficientRessourceLabel.FontSize = 40;
            _insufficientRessourceLabel.Width = _hintBox.AnchorBounds.Width;
            _insufficientRessourceLabel.FontName = "rajdhani_semibold";
            _insufficientRessourceLabel.AntiSpillType = AntiSpillType.None;
            _insufficientRessourceLabel.Filters = TextColors.LightRedShadow;
            _insufficientRessourceLabel.Multiline = false;
            _insufficientRessourceLabel.TextColor = TextColors.BasicRed;
            _insufficientRessourceLabel.Align = TextFormatAlign.Left;
            _insufficientRessourceLabel.VAlign = TextFormatVAlign.Middle;
            _insufficientRessourceLabel.MouseEnabled = false;
            _insufficientRessourceLabel.Text = "menu.INSUFFICIENT_RESOURCE_CAPS".LocString();
            _insufficientRessourceLabel.Y = 5;
            _hintBox.AddChild(_insufficientRessourceLabel);

            _insufficientRessourceHint = new TextBase();
            _insufficientRessourceHint.Name = "_insufficientRessourceHint";
            _insufficientRessourceHint.FontSize = 25;
            _insufficientRessourceHint.Width = _hintBox.AnchorBounds.Width;
            _insufficientRessourceHint.FontName = "rajdhani_semibold";
            _insufficientRessourceHint.AntiSpillType = AntiSpillType.None;
            _insufficientRessourceHint.TextColor = TextColors.BasicWhite;
            _insufficientRessourceHint.Align = TextFormatAlign.Left;
            _insufficientRessourceHint.VAlign = TextFormatVAlign.Middle;
            _insufficientRessourceHint.MouseEnabled = false;
            _insufficientRessourceHint.Text = ("menu.TAP_ON_TOKEN").LocString(true);
            _hintBox.AddChild(_insufficientRessourceHint);
            // Placed at the caption's text height, so the hint line starts right under the
            // caption.
            _insufficientRessourceHint.Y = (int)_insufficientRessourceLabel.TextHeight;


            // Green nine-slice button, 415 by 70, with the localized install label.
            _upgradeButton = MenuUtils.CreateNineSliceButton(415, 70, "Menus/assets/png/" + common.btn_generique_green,
                "menu.INSTALL_UPGRADE".LocString(), 40, 0x3A3532, TextFormatAlign.Right, null, 0, 20, 20, true, true, "", "rajdhani_semibold", 0);
            // With MouseChildren off, clicks land on the button itself and not on its label or
            // slices.
            _upgradeButton.MouseChildren = false;
            _upgradeButton.Name = "CarUpgradePopupUpgradeButton";
            _upgradeButton.onClick += OnUpgrade;
            _footer.AddChild(_upgradeButton);
            // Right aligned with a 20 px margin and centred vertically in the footer.
            _upgradeButton.X = _footer.AnchorBounds.Width - _upgradeButton.Width - 20;
            _upgradeButton.Y = _footer.AnchorBounds.Height * 0.5f - _upgradeButton.AnchorBounds.Height * 0.5f;
        }

        void OnUpgrade()
        {
            var progression = GameDll.World.GetPlayerProgression();
            // Pays for the tier-up of the car in the args, passing the same Index that chose the
            // displayed stat, then hides the popup.
            progression.PayForCarTierUp(_data.CarInfo, _data.Index);
            Hide();
        }

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level means the token names a field of an ancestor class, so the level is
            // lowered by one and the request goes to the base class.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, --level, value);
                return;
            }
            // The token numbers here must match the values in the map built by GetCarUpgradePopupFastToken and the cases
            // in GetFastValue. Adding a field means adding the same number in all three places.
            switch (token)
            {
                case 1:
                {
                    _blocker = (RectangleSprite)value;
                    break;
                }
                case 2:
                {
                    _window = (TopBarWindow)value;
                    break;
                }
                case 3:
                {
                    _middleContainer = (ContainerControl)value;
                    break;
                }
                case 4:
                {
                    _requirementLabel = (TextBase)value;
                    break;
                }
                case 5:
                {
                    _statsBox = (ContainerControl)value;
                    break;
                }
                case 6:
                {
                    _statsValue = (TextBase)value;
                    break;
                }
                case 7:
                {
                    _statsValueAdded = (TextBase)value;
                    break;
                }
                case 8:
                {
                    _statsLabel = (TextBase)value;
                    break;
                }
                case 9:
                {
                    _prValue = (TextBase)value;
                    break;
                }
                case 10:
                {
                    _prValueAdded = (TextBase)value;
                    break;
                }
                case 11:
                {
                    _prLabel = (TextBase)value;
                    break;
                }
                case 12:
                {
                    _tokenBox = (ContainerControl)value;
                    break;
                }
                case 13:
                {
                    _tokenQuantity = (TextBase)value;
                    break;
                }
                case 14:
                {
                    _tokenIco = (BitmapBase)value;
                    break;
                }
                case 15:
                {
                    _tokenToolTip = (ToolTipHitZone)value;
                    break;
                }
                case 16:
                {
                    _findIco = (BitmapBase)value;
                    break;
                }
                case 17:
                {
                    _footer = (ContainerControl)value;
                    break;
                }
                case 18:
                {
                    _hintBox = (ContainerControl)value;
                    break;
                }
                case 19:
                {
                    _insufficientRessourceLabel = (TextBase)value;
                    break;
                }
                case 20:
                {
                    _insufficientRessourceHint = (TextBase)value;
                    break;
                }
                case 21:
                {
                    _upgradeButton = (FancyButton)value;
                    break;
                }
                case 22:
                {
                    _data = (CarUpgradePopupArgs)value;
                    break;
                }
                // A token with no case here is reported as a FastAccessException.
                default:
                {
                    throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            object result;
            // Same level routing as SetFastValue: non-zero levels are served by the base class
            // with the level lowered by one.
            if (level != 0)
            {
                result = base.GetFastValueAtLevel(token, --level);
                return result;
            }
            switch (token)
            {
                case 1:
                {
                    result = _blocker;
                    break;
                }
                case 2:
                {
                    result = _window;
                    break;
                }
                case 3:
                {
                    result = _middleContainer;
                    break;
                }
                case 4:
                {
                    result = _requirementLabel;
                    break;
                }
                case 5:
                {
                    result = _statsBox;
                    break;
                }
                case 6:
                {
                    result = _statsValue;
                    break;
                }
                case 7:
                {
                    result = _statsValueAdded;
                    break;
                }
                case 8:
                {
                    result = _statsLabel;
                    break;
                }
                case 9:
                {
                    result = _prValue;
                    break;
                }
                case 10:
                {
                    result = _prValueAdded;
                    break;
                }
                case 11:
                {
                    result = _prLabel;
                    break;
                }
                case 12:
                {
                    result = _tokenBox;
                    break;
                }
                case 13:
                {
                    result = _tokenQuantity;
                    break;
                }
                case 14:
                {
                    result = _tokenIco;
                    break;
                }
                case 15:
                {
                    result = _tokenToolTip;
                    break;
                }
                case 16:
                {
                    result = _findIco;
                    break;
                }
                case 17:
                {
                    result = _footer;
                    break;
                }
                case 18:
                {
                    result = _hintBox;
                    break;
                }
                case 19:
                {
                    result = _insufficientRessourceLabel;
                    break;
                }
                case 20:
                {
                    result = _insufficientRessourceHint;
                    break;
                }
                case 21:
                {
                    result = _upgradeButton;
                    break;
                }
                case 22:
                {
                    result = _data;
                    break;
                }
                default:
                {
                    throw new FastAccessException(token);
                }
            }
            return result;
        }

        /// <summary>
        /// Synchronized puts the whole static method under one lock, so two threads cannot both
        /// build the map.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetCarUpgradePopupFastToken(FastTokenKey fastTokenKey, int level)
        {
            // Built on first use with capacity 22, one entry per field; each key pairs the
            // assembly-qualified class name with a field name.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(22)
            {
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_blocker"),
                1
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_window"),
                2
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_middleContainer"),
                3
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_requirementLabel"),
                4
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_statsBox"),
                5
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_statsValue"),
                6
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_statsValueAdded"),
                7
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_statsLabel"),
                8
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_prValue"),
                9
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_prValueAdded"),
                10
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_prLabel"),
                11
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_tokenBox"),
                12
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_tokenQuantity"),
                13
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_tokenIco"),
                14
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_tokenToolTip"),
                15
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_findIco"),
                16
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_footer"),
                17
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_hintBox"),
                18
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_insufficientRessourceLabel"),
                19
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_insufficientRessourceHint"),
                20
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_upgradeButton"),
                21
            },
            {
                new FastTokenKey("[UserInterface.dll]UserInterface.Popups.CarUpgrade.CarUpgradePopup", "_data"),
                22
            }
        };
            int token;
            // Keys not in this class's map go to PopupBase with the level raised by one. A hit
            // puts the level in bits 24 and up above the field number: _prValue at level 0 gives
            // 9, and at level 2 gives 9 | 2 << 24 = 33554441.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = PopupBase.GetPopupBaseFastToken(fastTokenKey, level + 1);
            else
                token |= level << 24;
            return token;
        }
    }
}
