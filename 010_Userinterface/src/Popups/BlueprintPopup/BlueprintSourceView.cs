/*
 * Shows one building from a short fixed list on a 300 by 375 card: its shop image, its upper-cased
 * name, and either a green go button or a locked banner with a lock icon and the unlock level. The
 * constructor builds every child once through Init and CreateLockedContainer. SetContent then
 * fills them for a list index and a player level, and it can be called again to switch buildings.
 * Tapping go finds the placed building on the current map by the stored id and redirects to its
 * menu.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

using Game.Utils;
using Game.Data;
using Game.Data.Generic;
using Game.Utils.Extensions;
using Game.Components.Gameplay.Buildings.Generic;

namespace UserInterface.Popups.BlueprintPopup
{
    public class BlueprintSourceView : ContainerControl
    {
        private BitmapBase _buildingImage;
        private TextBase _buildingName;
        private FancyButton _goButton;
        private ContainerControl _lockedContainer;
        private TextBase _lockedLabel;
        private BitmapBase _lockedIco;
        /// <summary>
        /// SetContent picks from this list by index. The index is read inside the lookup lambda, so
        /// an index outside 0..3 throws as soon as the table has any entry.
        /// </summary>
        private List<string> _buildingList = new List<string>() { "menu_racing_career", "menu_racing_trial", "atomic_orders", "event_manager" };
        /// <summary>
        /// Set only when SetContent finds a matching building. OnTapGo and the atomic_orders image
        /// offset both read it.
        /// </summary>
        private string _buildingID;

        /// <summary>
        /// Horizontal inset on each side of the building image, so the image is 300 - 2 * 10 = 280
        /// wide.
        /// </summary>
        private float _icoMargins = 10;

        public BlueprintSourceView()
        {
            Init();
        }

        public void SetContent(int index, int playerLevel)
        {
            // Takes the first table row whose Id matches. If none matches, the method leaves every
            // child and _buildingID unchanged.
            Building building = Buildings.Table.Where((b) => b.Id == _buildingList[index]).FirstOrDefault();
            if (building != null)
            {
                _buildingID = _buildingList[index];
                _lockedLabel.Text = "menu.CAR_CENTER_UNLOCK_LEVEL".LocString(building.UnlockLevel);

                // Recomputed because the label text, and with it the measured text width, has
                // changed since CreateLockedContainer. The total is the icon, a 10 gap and the
                // text, and it is centred in the 255-wide container.
                var totalWidth = _lockedIco.Width + 10 + _lockedLabel.TextWidth;
                _lockedIco.X = _lockedContainer.AnchorBounds.Width * 0.5f - totalWidth * 0.5f;
                _lockedLabel.X = _lockedIco.X;

                // Equal levels count as unlocked, so level 15 against an unlock level of 15 shows
                // go. The banner and the button share the bottom row, so only one is visible.
                bool isLocked = playerLevel < building.UnlockLevel;
                _lockedContainer.Visible = isLocked;
                _goButton.Visible = !isLocked;


                _buildingImage.Img = "";
                _buildingImage.Img = building.ShopImagePath;
                // The width is reset after the image changes, and ScaleX is copied to ScaleY to
                // keep the aspect ratio. A 560-wide source becomes 280 wide with both scales at
                // 0.5.
                _buildingImage.Width = AnchorBounds.Width - _icoMargins * 2;
                _buildingImage.ScaleY = _buildingImage.ScaleX;
                _buildingImage.X = _icoMargins;
                _buildingImage.Y = -10;
                // Only atomic_orders uses a different vertical offset, 45 instead of the default
                // -10.
                if (_buildingID == "atomic_orders")
                {
                    _buildingImage.Y = 45;
                }
                _buildingName.Text = building.Name.ToLocalUpper();
                _buildingName.X = AnchorBounds.Width * 0.5f - _buildingName.Width * 0.5f;
                // Places the name 10 above the go button, whereas Init placed it flush against the
                // button.
                _buildingName.Y = _goButton.Y - _buildingName.Height - 10;
            }
        }

        private void Init()
        {
            // Every child below is positioned against these bounds.
            AnchorBounds = new Rectangle(0, 0, 300, 375);

            _buildingImage = new BitmapBase();
            _buildingImage.Img = "Menus/assets/png/" + Assets.shop.shop_container_relay_facility;
            _buildingImage.Width = AnchorBounds.Width - _icoMargins * 2;
            _buildingImage.ScaleY = _buildingImage.ScaleX;
            _buildingImage.X = _icoMargins;
            AddChild(_buildingImage);

            _buildingName = new TextBase();
            _buildingName.Width = AnchorBounds.Width;
            _buildingName.Height = 40;
            _buildingName.FontSize = 25;
            _buildingName.FontName = "Raleway_SemiBoldItalic";
            _buildingName.TextColor = 0xFFFFFF;
            _buildingName.AntiSpillType = AntiSpillType.None;
            _buildingName.Multiline = false;
            _buildingName.Align = TextFormatAlign.CENTER;
            _buildingName.VAlign = TextFormatVAlign.MIDDLE;
            _buildingName.Text = "menu.REFRESH_SELECTION".LocString();
            AddChild(_buildingName);

            // The button is 320 wide, wider than the 300 card, so centring gives X = 150 - 160 =
            // -10 and Y = 375 - 60 = 315.
            _goButton = MenuUtils.CreateNineSliceButton(
                320, 60, "Menus/assets/png/" + Assets.common.btn_generique_green,
                "menu.GO".LocString(),
                40,
                0x3A3532,
                TextFormatAlign.CENTER,
                null, 0, 0, hitOvershoot: 20);
            _goButton.X = AnchorBounds.Width * 0.5f - _goButton.AnchorBounds.Width * 0.5f;
            _goButton.Y = AnchorBounds.Height - _goButton.AnchorBounds.Height;
            _goButton.TouchTap += OnTapGo;
            AddChild(_goButton);

            CreateLockedContainer();

            _buildingName.Y = _goButton.Y - _buildingName.Height;
        }

        private void OnTapGo(object sender, TouchEventArgs touchEvent)
        {
            // A missing map yields an empty sequence, so no building is found and the tap does
            // nothing.
            IEnumerable<BuildingComponent> buildings = Stage.World.GetMap()?.GetBuildings() ?? Enumerable.Empty<BuildingComponent>();
            BuildingComponent building = buildings.Where((b) => b.BuildingID == _buildingID).FirstOrDefault();

            if (building != null)
                MenuUtils.RedirectToBuilding(building.Data.MenuID, building, Stage);
        }

        private void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            // Centred at X = 150 - 127.5 = 22.5, with Y = 375 - 60 = 315, the same row as the go
            // button.
            _lockedContainer.AnchorBounds = new Rectangle(0, 0, 255, 60);
            _lockedContainer.X = AnchorBounds.Width * 0.5f - _lockedContainer.AnchorBounds.Width * 0.5f;
            _lockedContainer.Y = AnchorBounds.Height - _lockedContainer.AnchorBounds.Height;
            AddChild(_lockedContainer);

            // A half-transparent skewed shape fills the container behind the label and the icon.
            var lockedRect = new SkewedMask(_lockedContainer.AnchorBounds.Width, _lockedContainer.AnchorBounds.Height, 13, false, 0xFFFFFF, false, 1, 0);
            lockedRect.Alpha = 0.5f;
            _lockedContainer.AddChild(lockedRect);

            _lockedLabel = new TextBase();
            _lockedLabel.Width = _lockedContainer.AnchorBounds.Width;
            _lockedLabel.Height = _lockedContainer.AnchorBounds.Height;
            _lockedLabel.FontSize = 30;
            _lockedLabel.FontName = "rajdhani_semibold";
            _lockedLabel.TextColor = 0xA2EDFF;
            _lockedLabel.AntiSpillType = AntiSpillType.None;
            _lockedLabel.Multiline = true;
            _lockedLabel.Align = TextFormatAlign.CENTER;
            _lockedLabel.VAlign = TextFormatVAlign.MIDDLE;
            // SetContent replaces this with the localized unlock-level text. It is still measured
            // below for the initial layout.
            _lockedLabel.Text = "LEVEL 15";
            _lockedContainer.AddChild(_lockedLabel);

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + Assets.amp.lock_glow;
            _lockedIco.Width = 50;
            _lockedIco.ScaleY = _lockedIco.ScaleX;
            // The 50-wide icon is scaled uniformly and centred vertically in the 60-high
            // container.
            _lockedIco.Y = _lockedContainer.AnchorBounds.Height * 0.5f - _lockedIco.Height * 0.5f;
            _lockedContainer.AddChild(_lockedIco);

            var totalWidth = _lockedIco.Width + 10 + _lockedLabel.TextWidth;
            _lockedIco.X = _lockedContainer.AnchorBounds.Width * 0.5f - totalWidth * 0.5f;
            _lockedLabel.X = _lockedIco.X;
        }
    }
}
