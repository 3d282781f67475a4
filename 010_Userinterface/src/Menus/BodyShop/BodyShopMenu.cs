/*
 * Shows the player's unlocked cars as a scrolling grid of cards inside a top-bar window, and opens
 * a full-screen details view for the tapped car. Refresh builds the ordered car list. Both the
 * card data callback and the details view index into that list, so _projectReports and the list's
 * ItemCount must stay in step. OnPush reads an optional preselected car and the player level
 * before the first Refresh, and later progression events call Refresh again. The details view sits
 * in the root pop-up layer, not under this menu, so showing it hides the other root layers,
 * CloseDetails restores them, and OnPop removes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Game;
using Game.Components.PlayerProfile;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.CarCenterV2Components;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;

namespace UserInterface.Menus.BodyShop
{
    public class BodyShopMenu : MenuBase
    {
        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ScrollingList _carViewList;
        /// <summary>
        /// Cars shown in the list, in display order; card indices and _currentCarIndex both refer
        /// into it.
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _projectReports;
        private int _playerLevel;
        /// <summary>
        /// Negative horizontal spacing makes neighbouring card cells overlap; it works with the
        /// per-item X offsets set in ItemData.
        /// </summary>
        private const float _itemsSpacing = -60;
        private const float _itemsVSpacing = 10;
        private const float _tabsHeight = 75.0f;
        private Game.Data.Cars.CarClass _currentClass;
        /// <summary>
        /// Index into _projectReports of the car in the details view, or -1 after CloseDetails.
        /// </summary>
        private int _currentCarIndex;
        private CarProjectDetailsView _carDetails;

        public CarProjectDetailsView CarDetails
        {
            get => _carDetails;
        }

        /// <summary>
        /// Car Id taken from CarCenterArgs to open directly on the next Refresh; it is emptied once
        /// used.
        /// </summary>
        private string _preselectedCar = string.Empty;
        public BodyShopMenu()
        {
        }

        /// <summary>
        /// Back closes the details view first when it is open, and only otherwise pops this menu.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_carDetails.Visible)
            {
                _carDetails.OnBack();
            }
            else
            {
                MenuStack.Pop();
            }
        }

        protected override void Init()
        {
            base.Init();
            Rectangle localViewport = LocalViewport;
            _blocker = new RectangleSprite(localViewport, Color32.Black, Color32.Black, 1f, -1, -1);
            // A near-zero alpha leaves the full-viewport blocker practically invisible while it
            // still receives taps, which pop the menu through OnBlocker.
            _blocker.Alpha = 0.000001f;
            AddChild(_blocker);

            // The content area starts below the HUD top bar and is shortened by the same height,
            // so it fills the rest of the viewport.
            ContainerControl content = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, localViewport.Width, localViewport.Height - HUD.HUD.topBarHeight),
                X = localViewport.X,
                Y = localViewport.Y + HUD.HUD.topBarHeight,
                MouseEnabled = false
            };
            AddChild(content);
            Vector2 menuSize = MenuUtils.GetMenuSize(localViewport, 0, -15);

            // More than two menus on the stack counts as being opened from another menu; the flag
            // goes to the window, whose back button may then exist, hence the null checks on
            // backButton.
            bool isFromShop = Root.MenuStack.Count > 2;

            _window = new TopBarWindow(menuSize.X, menuSize.Y, "buildings.BUILDING_MENU_BODYSHOP_BUILDING".LocString(), TopBarWindow.Style.LargeMenu, 0f,isFromShop);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
           
            content.AddChild(_window);

            GridLayout carGridLayout = new GridLayout();
            carGridLayout.Orientation = GridLayout.GridLayoutOrientation.Vertical;
            carGridLayout.HSpacing = _itemsSpacing;
            carGridLayout.VSpacing = _itemsVSpacing;
            carGridLayout.HAnchor = HorizontalAnchor.Left;
            carGridLayout.VAnchor = VerticalAnchor.Top;
            carGridLayout.CellHeight = 0.5f;
            carGridLayout.CellWidth = 595;

            // The inner bounds start 70 to the left and are 185 narrower than the window content,
            // while the outer bounds and the mask span the full content width.
            Rectangle carListRect = new Rectangle(-70, 0, _window.content.AnchorBounds.Width - 185, _window.content.AnchorBounds.Height);

            Rectangle carOuterBounds = new Rectangle(-50, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);

            RectangleSprite carOuterMask = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Color32.Black, Color32.Black, 1f, -1, -1)
            {
                MouseEnabled = false,
                MouseChildren = false
            };

            _carViewList = new ScrollingList(typeof(RacingCarCard))
            {
                Layout = carGridLayout,
                InnerBounds = carListRect,
                OuterBounds = carOuterBounds,
                Mask = carOuterMask
            };
            _carViewList.AddChild(carOuterMask);
            _carViewList.X = 70;
            _carViewList.Y = 95;
          
            _window.content.AddChild(_carViewList);

            // The details view is sized to the whole viewport and parented to the root pop-up
            // layer rather than to this menu, so OnPop must remove it explicitly.
            _carDetails = new CarProjectDetailsView(localViewport.Width, localViewport.Height, Root.GetBridge<PlayerProfileBridge>(), Interactions);
            _carDetails.X = localViewport.X;
            _carDetails.Y = localViewport.Y;
            _carDetails.Visible = false;
            Root.LayerPopUps.AddChild(_carDetails);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            _carDetails.X = LocalViewport.X;
            _carDetails.Y = LocalViewport.Y;
            // Keeps the pop-up view matched to the viewport after a resize, since it is not laid
            // out as a child of this menu.
            _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
        }

        private void OnBlocker(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            _blocker.TouchTap += OnBlocker;

            _carDetails.OnCloseDetails += CloseDetails;
            _carDetails.closeButton.TouchTap += CloseAll;

            _carViewList.ItemTap += OnCarProjectTap;
            _carViewList.ItemData += ItemData;
            _window.closeButton.TouchTap += OnClose;
            if (_window.backButton != null)
            {
                _window.backButton.TouchTap += OnTapBack;
            }
            // Any change to a car's state rebuilds the list through Refresh.
            GameDll.World.GetPlayerProgression().OnCarInfoStateChanged += OnCarInfoStateChanged;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            _blocker.TouchTap -= OnBlocker;

            _carDetails.OnCloseDetails -= CloseDetails;
            _carDetails.closeButton.TouchTap -= CloseAll;

            _carViewList.ItemTap -= OnCarProjectTap;
            _carViewList.ItemData -= ItemData;
            _window.closeButton.TouchTap -= OnClose;
            if (_window.backButton != null)
            {
                _window.backButton.TouchTap -= OnTapBack;
            }
            // Progression may be unavailable at teardown, so the unsubscribe is guarded.
            var progression = GameDll.World.GetPlayerProgression();
            if (progression != null)
            {
                progression.OnCarInfoStateChanged -= OnCarInfoStateChanged;
            }
        }

        private void OnTapBack(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }
        private void OnCarInfoStateChanged(PlayerProgressionComponent.ICarInfo carInfo)
        {
            Refresh();
        }

        private void OnCarProjectTap(object sender, ListViewItemEventArgs e)
        {
            ShowCarDetails(e.ItemIndex);
        }

        private void Refresh()
        {
            PlayerProgressionComponent playerProgress = GameDll.World.GetPlayerProgression();

            // Only unlocked cars flagged for the car center are listed, sorted by ascending unlock
            // level.
            _projectReports = playerProgress.CarInfos.Where(cp => cp.IsUnlocked && cp.Data.ShowInCarCenter).OrderBy(cp => cp.Data.Token.UnlockLevel).ToList();

            // Setting ItemCount lets the list request cards through ItemData, which indexes
            // _projectReports, so the list must be assigned first.
            _carViewList.ItemCount = _projectReports.Count;
            
            if(_preselectedCar != string.Empty)
            {
                // Finds the preselected car's position by Id, then clears the request so later
                // refreshes do not reopen it, scrolls the list there and opens its details.
                int index = _projectReports.IndexOf(_projectReports.Where(p => p.Data.Id == _preselectedCar).FirstOrDefault());
                _preselectedCar = string.Empty;
                _carViewList.Value = index;
                ShowCarDetails(index);
            }

            // The old highlight is cleared before being re-applied at the tutorial target's
            // current index, because a refresh can reorder the list.
            _tutoListHelper.ResetTutorialHighlight();

            PlayerProgressionComponent.ICarInfo currentInfo = _projectReports
                .Where(p => p.Data.Id == _tutoListHelper.TutorialHighlightName).FirstOrDefault();
            if (currentInfo != null)
            {
                _tutoListHelper.SetTutorialHighlight(_projectReports.IndexOf(currentInfo),
                    _tutoListHelper.TutorialHighlightName);
            }
        }

        private void CloseAll(object sender, TouchEventArgs touchEvent)
        {
            CloseDetails();
            // Hides the details view first, so its root layers are restored, then pops every menu
            // above the HUD.
            MenuStack.PopAllAbove(typeof(HUD.HUD));
        }

        private void CloseDetails()
        {
            // -1 marks that no car is selected.
            _currentCarIndex = -1;
            _carDetails.EmptyStack();
            _carDetails.Hide();
            Interactions?.StateChanged(MenusTypes.CarProjectDetailsView, MenuInteractions.MenuStates.Hidden);
            // Restores the layers that ShowCarDetails hid; this is skipped when the menu has no
            // root.
            RootManager root = Root;
            if (root != null)
            {
                root.LayerFreemiumBar.Visible = true;
                root.LayerMenus.Visible = true;
                root.LayerBackground.Visible = true;
            }
        }

        private void SelectNext()
        {
            // Wraps to the first car after the last one; for example, with 4 cars index 3 becomes
            // (3 + 1) % 4 = 0, and the list scrolls to match.
            _currentCarIndex = (_currentCarIndex + 1) % _projectReports.Count;
            _carDetails.SetContent(_projectReports[_currentCarIndex], false, _playerLevel);
            _carViewList.Value = _currentCarIndex;
        }

        private void SelectPrevious()
        {
            // Steps back and wraps from the first car to the last; for example, 0 becomes Count -
            // 1.
            _currentCarIndex--;
            if (_currentCarIndex < 0)
                _currentCarIndex = _projectReports.Count - 1;
            _carDetails.SetContent(_projectReports[_currentCarIndex], false, _playerLevel);
            _carViewList.Value = _currentCarIndex;
        }

        private void ShowCarDetails(int index)
        {
            _currentCarIndex = index;
            _carDetails.SetContent(_projectReports[index], false, _playerLevel);
            // The ready handler unsubscribes itself when it runs, so each show triggers the
            // customization step once.
            _carDetails.OnReady += OnCarDetailsReady;
            _carDetails.Show();
            // Hides the other root layers so that only the full-screen details view is visible.
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }

        private void OnCarDetailsReady()
        {
            _carDetails.OnReady -= OnCarDetailsReady;
            _carDetails.ShowCustomization();
            Interactions?.StateChanged(MenusTypes.CarProjectDetailsView, MenuInteractions.MenuStates.Shown);
        }

        private void ItemData(object sender, ListViewItemEventArgs e)
        {
            RacingCarCard playerProjectItem = e.DisplayItem as RacingCarCard;
            // Each recycled card is refilled from the car at its list index and switched to body
            // shop mode.
            playerProjectItem.SetContent(_projectReports[e.ItemIndex], _playerLevel, false);
            playerProjectItem.SetBodyShopMode();
            playerProjectItem.Index = e.ItemIndex;
            // Even-indexed cards shift 85 to the left and odd ones stay at 0, staggering the
            // cards; for example, index 2 sits at -85 and index 3 at 0.
            if (e.ItemIndex %2 == 0)
            {
                playerProjectItem.AnchorBounds = new Rectangle(-85, 0, playerProjectItem.AnchorBounds.Width, playerProjectItem.AnchorBounds.Height);
            }
            else
            {
                playerProjectItem.AnchorBounds = new Rectangle(0, 0, playerProjectItem.AnchorBounds.Width, playerProjectItem.AnchorBounds.Height);
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            
            // A CarCenterArgs parameter names a car whose details open straight away.
            if (e.Param is CarCenterArgs carCenterArgs)
            {
                _preselectedCar = carCenterArgs.CarID;
            }
            
            // The player level is read before Refresh so that cards and details get the current
            // level.
            _playerLevel = GameDll.World.GetPlayerProfile().Level;
            Refresh();

            // The tutorial helper is bound to the list only after Refresh has set its item count.
            _tutoListHelper.Init(Interactions, _carViewList, MenusTypes.BodyShop);
            Interactions?.StateChanged(MenusTypes.BodyShopMenu, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Closing the details first restores the root layers they hid.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }

            // Removes the details view from the pop-up layer it was added to in Init.
            Root?.LayerPopUps.RemoveChild(_carDetails);
            Interactions?.StateChanged(MenusTypes.BodyShopMenu, MenuInteractions.MenuStates.Hidden);
            _tutoListHelper.Clear();
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // Pops every menu above the HUD, then hides the details view if it is still open.
            MenuStack.PopAllAbove(typeof(HUD.HUD));

            if (_carDetails.Visible)
            {
                CloseDetails();
            }
        }
    }
}
