/*
 * Shows one list of shop items in two interchangeable presentations, a thumbnail grid and a
 * detailed list, chosen by two tab buttons at the top right beside a localized title on the left.
 * SetContent stores the items and pushes them only to the view of the current tab. Switching tabs
 * clears redirection highlights, raises onViewStyleChanged and then fills the newly active view
 * from the stored list. Grab events from both views are forwarded unchanged, tutorial and
 * redirection highlight calls go to both views, and GoToBuilding reaches only the active one.
 */
using System.Collections.Generic;
using Game.Data;
using Game.UI;
using Game.Utils;
using Ixtarex.Engine.UI;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Bridges;
using static UserInterface.Utilities.ShopUtils;

namespace UserInterface.Menus.Shop
{
    internal class ShopSwitchViewStyles : Control
    {
        public delegate void OnViewStyleChanged(Shop.ViewStyle style);

        /// <summary>
        /// Raised from OnTabChanged with the new tab index cast to Shop.ViewStyle.
        /// </summary>
        public OnViewStyleChanged onViewStyleChanged;

        public delegate void OnGrabBuilding(BuildingIcon building, Vector2 touchStagePos);

        public OnGrabBuilding onGrabBuilding;

        private TabsContainer _viewStyles;

        public SubMenuType subMenuType { get; private set; }

        private ShopDetailedView _detailedView;

        private ShopThumbnailView _thumbnailView;

        /// <summary>
        /// Starts empty, so a Refresh caused by a tab change before SetContent hands an empty list
        /// to the view.
        /// </summary>
        private List<ShopItemReport> _items = new List<ShopItemReport>();

        private const float _titleMargins = 25f;

        private const float _tabWidth = 120f;
        private const float _tabHeight = 103f;

        private const float _tabIconSize = 75f;

        private const float _tabSpacing = 0f;
        private const float _tabPadding = 0f;

        /// <summary>
        /// Set by SetContent and not read anywhere in this class.
        /// </summary>
        public string SubTabId = "";

        public ShopSwitchViewStyles(float width, float height, string title, SubMenuType subMenuType, MenuInteractions interactions, float listOffset = 0, float containerOffset = 0)
        {
            this.subMenuType = subMenuType;

            // The container is shortened by containerOffset and moved down by the same amount, so
            // its bottom edge stays at the full height.
            _viewStyles = new TabsContainer(width, height - containerOffset, TabsContainer.Layout.TopRightToLeft, _tabHeight, _tabSpacing, _tabPadding, _tabPadding);
            _viewStyles.Y = containerOffset;
            _viewStyles.onTabChanged += OnTabChanged;

            // Both views take the tab content area, lose listOffset from its height and are
            // shifted down by it, keeping their bottom edge in place.
            _detailedView = new ShopDetailedView(_viewStyles.tabContentBounds.Width, _viewStyles.tabContentBounds.Height - listOffset, interactions);
            _detailedView.Y = listOffset;
            _detailedView.onGrabBuilding += OnGrab;

            _thumbnailView = new ShopThumbnailView(_viewStyles.tabContentBounds.Width, _viewStyles.tabContentBounds.Height - listOffset, interactions);
            _thumbnailView.Y = listOffset;
            _thumbnailView.onGrabBuilding += OnGrab;

            // Tab indices are cast straight to Shop.ViewStyle throughout, so the order of these
            // two AddTab calls has to agree with the numeric values of that enum.
            _viewStyles.AddTab(CreateTabButton(Assets.shop.icon_thumbnail, _tabWidth, _tabHeight, "buttonThumbnail"), _thumbnailView);
            _viewStyles.AddTab(CreateTabButton(Assets.shop.icon_list, _tabWidth, _tabHeight, "buttonDetailedView"), _detailedView);


            AddChild(_viewStyles);

            TextBase titleText = new TextBase();
            titleText.FontName = "rajdhani_semibold";
            titleText.TextColor = 0xFFFFFF;
            titleText.Align = TextFormatAlign.Left;
            titleText.VAlign = TextFormatVAlign.Middle;
            titleText.AntiSpillType = AntiSpillType.None;
            titleText.FontSize = 60;
            titleText.X = _titleMargins;
            titleText.Y = containerOffset;
            // Spacing and padding are zero, so this is width minus both tabs minus 50; for a width
            // of 800 the title gets 800 - 240 - 50 = 510.
            titleText.Width = width - _tabPadding - _tabSpacing - 2 * _tabWidth - 50;
            // Matches the tab height so the middle-aligned title lines up with the tab row.
            titleText.Height = 103f;
            titleText.Text = title.LocString();
            AddChild(titleText);
        }

        public void SetTutorialHighlight(string building)
        {
            _thumbnailView.SetTutorialHighlight(building);
            _detailedView.SetTutorialHighlight(building);
        }

        public void ResetTutorialHighlight()
        {
            _thumbnailView.ResetTutorialHighlight();
            _detailedView.ResetTutorialHighlight();
        }

        public void GoToBuilding(string building)
        {
            // A tab index that is neither List nor Thumbnail falls through and nothing is
            // scrolled.
            switch ((Shop.ViewStyle)_viewStyles.CurrentTab())
            {
                case Shop.ViewStyle.List:
                    {
                        _detailedView.GoToBuilding(building, true);
                        break;
                    }
                case Shop.ViewStyle.Thumbnail:
                    {
                        _thumbnailView.GoToBuilding(building, true);
                        break;
                    }
            }
        }

        public void ResetRedirectionHighlight()
        {
            _detailedView.ResetRedirectionHighlight();
            _thumbnailView.ResetRedirectionHighlight();
        }

        public void SetViewStyle(Shop.ViewStyle style)
        {
            _viewStyles.SelectTab((int)style);
        }

        public void SetContent(List<ShopItemReport> shopItems, string subTabId)
        {
            // Keeps a reference to the caller's list, not a copy, so later tab switches refill
            // from whatever that list then holds.
            SubTabId = subTabId;
            _items = shopItems;
            Refresh();
        }

        public IEnumerable<ShopItemThumbnail> GetThumbnailItems()
        {
            return _thumbnailView.GetItems();
        }

        public IEnumerable<ShopItemDetailed> GetDetailedItems()
        {
            return _detailedView.GetItems();
        }

        /// <summary>
        /// Only the visible view is filled; the hidden one receives the items when its tab is
        /// selected and OnTabChanged calls back here.
        /// </summary>
        private void Refresh()
        {
            switch ((Shop.ViewStyle)_viewStyles.CurrentTab())
            {
                case Shop.ViewStyle.List:
                    {
                        _detailedView.SetContent(_items);
                        break;
                    }
                case Shop.ViewStyle.Thumbnail:
                    {
                        _thumbnailView.SetContent(_items);
                        break;
                    }
            }
        }

        private void OnTabChanged(int index)
        {
            // Highlights are cleared before listeners hear of the change and before the new view
            // is refilled.
            ResetRedirectionHighlight();
            onViewStyleChanged?.Invoke((Shop.ViewStyle)index);
            Refresh();
        }

        private void OnGrab(BuildingIcon building, Vector2 touchStagePos)
        {

            // With no subscriber the grab is dropped.
            onGrabBuilding?.Invoke(building, touchStagePos);
        }

        private Toggle CreateTabButton(string icon, float width, float height, string name)
        {
            // The plain state has a grey icon and no background, and the selected state has a
            // white icon over the selected background. The third reuses that background with the
            // grey tint, and the plain state is passed twice.
            ContainerControl defaultBG = CreateTabButtonState(icon, null, width, height, 0x6E6E87);
            ContainerControl selectedBG = CreateTabButtonState(icon, Assets.shop.list_type_selected, width, height, 0xFFFFFF);
            ContainerControl disabledHoverBG = CreateTabButtonState(icon, Assets.shop.list_type_selected, width, height, 0x6E6E87);

            Toggle button = new Toggle(width, height, selectedBG, defaultBG, disabledHoverBG, defaultBG, 0.0f);
            button.Name = name;
            return button;
        }


        private ContainerControl CreateTabButtonState(string iconName, string bgName, float width, float height, uint color)
        {
            ContainerControl state = new ContainerControl();
            state.AnchorBounds = new Rectangle(0, 0, width, height);

            // Draw the tab selected bg if the name is given
            if (bgName != null)
            {
                // Draw the background
                BitmapBase bg = new BitmapBase(bgName);
                // Shifted 10 left and made 22 wider and 14 taller, so the background spills past
                // the tab bounds on every side except the top.
                bg.X = -10f;
                bg.Height = height + 14;
                bg.Width = width + 22;
                state.AddChild(bg);
            }
            // Draw the icon centered
            BitmapBase iconSkin = new BitmapBase(iconName);
            iconSkin.Height = _tabIconSize;
            iconSkin.Width = _tabIconSize;
            // Centres the 75-unit icon: in a 120 by 103 tab it lands at X 22.5 and Y 14.
            iconSkin.X = (width - iconSkin.Width) / 2;
            iconSkin.Y = (height - iconSkin.Height) / 2;

            // Only the icon is tinted; the background keeps its own colours.
            Colorize.Tint(iconSkin, color);
            state.AddChild(iconSkin);

            return state;
        }



    }
}
