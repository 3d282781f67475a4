/*
 * Lists the player's car projects as cards in a scrolling grid, filtered by the chosen car-class
 * tab, and opens a full-screen details overlay for a tapped car. OnPush stores any preselected car
 * id and the player level, then selects the first tab. OnTabSelected and car-state changes both go
 * through Refresh, which rebuilds _projectReports. The list fills each card from _projectReports
 * by index in ItemData, and the details navigation reads the same list. The overlay sits on the
 * pop-up layer rather than inside this menu, so showing it hides the menu, background and freemium
 * layers, and CloseDetails restores them.
 */
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using static Game.Data.Tokens;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Bridges;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus;
using UserInterface.Menus.CareerMenu;
using UserInterface.Menus.CarCenter.CarCenterV2Components;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing;
using UserInterface.Utilities;
using UserInterface.Widgets.FlatGrey;
using static Game.Components.PlayerProfile.PlayerProgressionComponent;

namespace UserInterface.Menus.CarCenter
{
    public class CarCenterV2 : MenuBase
    {
        // ---------------------
        // ---- Background ----
        // ---------------------

        private RectangleSprite _blocker;

        // ------------------
        // ---- Elements ----
        // ------------------

        private TopBarWindow _window;
        private ScrollingList _carViewList;

        /// <summary>
        /// Filtered and sorted cars behind both the list cards and the details navigation; list
        /// indices and _currentCarIndex all point into it, so it must be rebuilt before ItemCount
        /// is set.
        /// </summary>
        private List<ICarInfo> _projectReports;
        private CarClassTabsContainer _tabsContainer;

        private int _playerLevel;

        /// <summary>
        /// Negative horizontal spacing makes neighbouring cards overlap by 60 units; ItemData adds
        /// a further 85-unit left shift to even-indexed cards.
        /// </summary>
        private const float _itemsSpacing = -60;
        private const float _itemsVSpacing = 10f;
        private const float _tabsHeight = 75f;

        /// <summary>
        /// Starts as an instance rather than null, so Refresh filters by class; a null class would
        /// list every car shown in the car center regardless of class.
        /// </summary>
        private CarClass _currentClass = new CarClass();
        /// <summary>
        /// Index of the car shown in the details overlay, or -1 once it is closed; SelectNext from
        /// -1 lands on 0.
        /// </summary>
        private int _currentCarIndex;
        private CarProjectDetailsView _carDetails;
        public CarProjectDetailsView CarDetails => _carDetails;

        /// <summary>
        /// Car id to open straight into details, set from push arguments or a car-state change;
        /// Refresh consumes it once and resets it to empty.
        /// </summary>
        private string _preselectedCar = string.Empty;

        /// <summary>
        /// These three are recomputed on every access; _eventCarInfo is null unless the active
        /// event is a racing event that is in progress.
        /// </summary>
        private RacingEventComponent _currentEvent => EventManagerComponent.SafeLoader.Client?.ActiveEvent as RacingEventComponent;
        private bool _eventInProgress => _currentEvent?.State == EventComponent.EEventState.InProgress;
        private ICarInfo _eventCarInfo => _eventInProgress ? GameDll.World.GetPlayerProgression().GetCarInfo(_currentEvent?.Event.CarIdReal) : null;
        public CarCenterV2()
        {
            IsKeepingBelowVisible = true;
        }

        public override void OnBackKeyPress()
        {
            // Back closes the details overlay first, and only pops this menu when no overlay is
            // open.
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

            // ---------------------
            // ---- Background -----
            // ---------------------

            Rectangle contentR = LocalViewport;
            // Full-viewport black rectangle kept at a near-zero alpha so it is not seen; a tap on
            // it pops the menu through OnBlocker.
            _blocker = new RectangleSprite(contentR,
                    Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1.0f, -1.0f);

            _blocker.AnchorReference = AnchorReference.Parent;
            _blocker.VAnchor = VerticalAnchor.CENTER;
            _blocker.HAnchor = HorizontalAnchor.CENTER;
            _blocker.Alpha = 0.000001f;
            AddChild(_blocker);

            // ------------------
            // ---- Content -----
            // ------------------

            ContainerControl itemContainer = new ContainerControl();
            // The content area starts below the HUD top bar: its height is reduced by, and its Y
            // moved down by, topBarHeight.
            itemContainer.AnchorBounds = new Rectangle(0f, 0f, contentR.Width, contentR.Height - HUD.HUD.topBarHeight);

            itemContainer.X = contentR.X;
            itemContainer.Y = contentR.Y + HUD.HUD.topBarHeight;
            itemContainer.MouseEnabled = false;
            AddChild(itemContainer);

            Vector2 size = MenuUtils.GetMenuSize(contentR, 0, -15);
            // A back button is created only when more than two menus are stacked; the listener
            // code checks it for null for this reason.
            bool backButton = Root.MenuStack.Count > 2;
            _window = new TopBarWindow(size.X,
                size.Y,
                "menu.CAR_CENTER".LocString(),
                TopBarWindow.Style.LargeMenu, 0, backButton);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.RIGHT;
            _window.VAnchor = VerticalAnchor.BOTTOM;
            itemContainer.AddChild(_window);

            // ----------------------
            // ---- Car List View ---
            // ----------------------

            GridLayout layout = new GridLayout();
            layout.Orientation = GridLayout.GridLayoutOrientation.Horizontal;
            layout.HSpacing = _itemsSpacing;
            layout.VSpacing = _itemsVSpacing;
            layout.HAnchor = HorizontalAnchor.LEFT;
            layout.VAnchor = VerticalAnchor.TOP;
            layout.CellHeight = 0.5f;
            layout.CellWidth = 595;

            // With the list placed at X = 70, the inner bounds starting at -70 begin at the
            // content's left edge; their width leaves 185 units free on the right.
            Rectangle r = new Rectangle(-70f, 0f, _window.content.AnchorBounds.Width - 185f, _window.content.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(-50f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);

            RectangleSprite mask = new RectangleSprite(new Rectangle(0f, 0f, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1.0f, -1.0f);
            // The mask only clips the cards; with mouse input off, taps pass through to the cards
            // underneath.
            mask.MouseEnabled = mask.MouseChildren = false;

            _carViewList = new ScrollingList(typeof(RacingCarCard));
            _carViewList.Layout = layout;
            _carViewList.InnerBounds = r;
            _carViewList.OuterBounds = outerBounds;
            _carViewList.Mask = mask;
            _carViewList.AddChild(mask);

            _carViewList.X = 70;
            _carViewList.Y = 95;

            _window.content.AddChild(_carViewList);

            // ----------------
            // ---- Tabs -----
            // ----------------

            _tabsContainer = new CarClassTabsContainer(700f, _tabsHeight, 5f);
            _window.content.AddChild(_tabsContainer);
            // Right-aligns the tabs with an 80-unit overhang: a 1200-wide content area and
            // 700-wide tabs give X = 580.
            _tabsContainer.X = _window.content.AnchorBounds.Width - _tabsContainer.AnchorBounds.Width + 80;
            _tabsContainer.Y = _itemsVSpacing;

            // -----------------------------
            // ---- Car Details Overlay ----
            // -----------------------------

            _carDetails = new CarProjectDetailsView(contentR.Width,
               contentR.Height,
               Root.GetBridge<PlayerProfileBridge>(), Interactions);

            _carDetails.X = contentR.X;
            _carDetails.Y = contentR.Y;
            _carDetails.Visible = false;
            Root.LayerPopUps.AddChild(_carDetails);
        }

        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);

            // The overlay is not a child of this menu, so it has to follow viewport changes
            // itself.
            _carDetails.X = LocalViewport.X;
            _carDetails.Y = LocalViewport.Y;
            _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
        }

        private void OnBlocker(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            // Every subscription here has a matching removal in UnregisterBaseListeners; removing
            // a newly built delegate works because delegates compare equal by target and method.
            Interactions.Close[MenusTypes.CarCenter] += OnCloseMenu;
            _blocker.TouchTap += OnBlocker;
            _tabsContainer.TabSelected += new CarClassTabsContainer.OnTabSelected(OnTabSelected);
            _carDetails.OnCloseDetails += new CarProjectDetailsView.CloseDetails(CloseDetails);
            _carDetails.closeButton.TouchTap += CloseAll;
            _carViewList.ItemTap += OnCarProjectTap;
            _carViewList.ItemData += ItemData;
            _window.closeButton.TouchTap += OnClose;
            if (_window.backButton != null)
            {
                _window.backButton.TouchTap += OnTapBack;
            }
            GameDll.World.GetPlayerProgression().OnCarInfoStateChanged += OnCarInfoStateChanged;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            Interactions.Close[MenusTypes.CarCenter] -= OnCloseMenu;
            _blocker.TouchTap -= OnBlocker;
            _tabsContainer.TabSelected -= new CarClassTabsContainer.OnTabSelected(OnTabSelected);
            _carDetails.OnCloseDetails -= new CarProjectDetailsView.CloseDetails(CloseDetails);
            _carDetails.closeButton.TouchTap -= CloseAll;
            _carViewList.ItemTap -= OnCarProjectTap;
            _carViewList.ItemData -= ItemData;
            _window.closeButton.TouchTap -= OnClose;
            if (_window.backButton != null)
            {
                _window.backButton.TouchTap -= OnTapBack;
            }
            // Progression may be gone during teardown, so it is checked before unsubscribing.
            var progression = GameDll.World.GetPlayerProgression();
            if (progression != null)
            {
                progression.OnCarInfoStateChanged -= OnCarInfoStateChanged;
            }
        }

        private void OnCloseMenu(object sender, TouchEventArgs e)
        {
            CloseAll(null, null);
        }

        private void OnTapBack(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        private void OnCarInfoStateChanged(ICarInfo carInfo)
        {
            // Remembering the id makes Refresh reopen the details for this car, provided it is
            // still in the current tab's list.
            _preselectedCar = carInfo.Data.Id;
            Refresh();
        }

        private void OnCarProjectTap(object sender, ListViewItemEventArgs e)
        {
            ShowCarDetails(e.ItemIndex);
        }

        private void OnTabSelected(int index, CarClass carClass)
        {
            // Refresh runs only when the tab's class differs from the current one.
            if (_currentClass != carClass)
            {
                _currentClass = carClass;
                Refresh();
            }
        }

        private void Refresh()
        {
            PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();
            // Id of the car used by the running event, compared against each car below.
            var eventCarId = _eventCarInfo?.Data.CarID ?? "";
            if (_currentClass != null)
            {
                // Sorts by unlock level ascending, with the event car's key lowered by 1000 so it
                // comes first: unlock level 12 becomes -988. OrderBy is stable, so equal levels
                // keep progression order.
                _projectReports = playerProgression.CarInfos.Where((ICarInfo cp) => cp.Data.CarClass.Id == _currentClass.Id && cp.ShowInCarCenter).OrderBy((ICarInfo cp) => cp.Data.Token.UnlockLevel - (cp.Data.CarID == eventCarId ? 1000: 0)).ToList();
            }
            else
            {
                _projectReports = playerProgression.CarInfos.Where((ICarInfo cp) => cp.ShowInCarCenter).OrderBy((ICarInfo cp) => cp.Data.Token.UnlockLevel - (cp.Data.CarID == eventCarId ? 1000 : 0)).ToList();
            }
            // Set only after the list is rebuilt, so ItemData calls index into the new contents.
            _carViewList.ItemCount = _projectReports.Count;     

            if (_preselectedCar != string.Empty )
            {
                // If no car matches, FirstOrDefault yields null and IndexOf gives -1, so the
                // preselection is skipped.
                int index = _projectReports.IndexOf((from p in _projectReports where p.Data.Id == _preselectedCar select p).FirstOrDefault());
                // Cleared before the details are shown so the preselection applies only once.
                _preselectedCar = string.Empty;
                if (index != -1)
                {
                    _carViewList.Value = index;
                    ShowCarDetails(index);
                }
            }

            // Sorting and filtering may move the tutorial car, so the highlight is cleared and
            // re-set at its new index; if the car is not in this tab, no highlight is applied.
            _tutoListHelper.ResetTutorialHighlight();
            ICarInfo carInProgress = (from p in _projectReports where p.Data.Id == _tutoListHelper.TutorialHighlightName select p)
                                             .FirstOrDefault();

            if (carInProgress != null)
            {
                _tutoListHelper.SetTutorialHighlight(_projectReports.IndexOf(carInProgress),
                                                     _tutoListHelper.TutorialHighlightName);

            }
        }

        private void CloseAll(object sender, TouchEventArgs touchEvent)
        {
            // Hides the overlay and restores the layers first, then pops every menu above the HUD.
            CloseDetails();

           MenuStack.PopAllAbove(typeof(HUD.HUD));
        }

        private void CloseDetails()
        {
            // -1 marks that no car is shown in details.
            _currentCarIndex = -1;
            _carDetails.EmptyStack();
            _carDetails.Hide();
            Interactions?.StateChanged(MenusTypes.UPGRADE_CATALOG, MenuInteractions.MenuStates.Hidden);

            RootManager root = Root;
            if (root != null)
            {
                // The freemium bar comes back only when the career chapter menu is not on the
                // stack.
                root.LayerFreemiumBar.Visible = !MenuStack.Contains(typeof(RaceCareerChapterMenu));
                root.LayerMenus.Visible = true;
                root.LayerBackground.Visible = true;
            }
        }

        private void SelectNext()
        {
            // Wraps forward: with 5 cars, index 4 goes to 0.
            _currentCarIndex = (_currentCarIndex + 1) % _projectReports.Count;

            _carDetails.SetContent(_projectReports[_currentCarIndex],
                false, _playerLevel);
            _carViewList.Value = _currentCarIndex;
        }

        private void SelectPrevious()
        {
            // Wraps backward: from index 0, or -1 after closing, it goes to the last car.
            _currentCarIndex--;

            if (_currentCarIndex < 0)
                _currentCarIndex = _projectReports.Count - 1;

            _carDetails.SetContent(_projectReports[_currentCarIndex],
                false, _playerLevel);
            _carViewList.Value = _currentCarIndex;
        }

        private void ShowCarDetails(int index)
        {
            _currentCarIndex = index;
            _carDetails.SetContent(_projectReports[index],
                false, _playerLevel);
            // One-shot ready notification; OnCarDetailsReady unsubscribes itself before opening
            // the upgrade view.
            _carDetails.OnReady += new CarProjectDetailsView.Ready(OnCarDetailsReady);
            _carDetails.Show();

            // The overlay covers the screen, so the layers beneath are hidden until CloseDetails
            // shows them again.
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }

        private void OnCarDetailsReady()
        {
            // Unsubscribing first means a later Show does not stack a second handler on this one.
            _carDetails.OnReady -= new CarProjectDetailsView.Ready(OnCarDetailsReady);
            _carDetails.ShowUpgrade();
            Interactions?.StateChanged(MenusTypes.UPGRADE_CATALOG, MenuInteractions.MenuStates.Shown);
        }

        private void ItemData(object sender, ListViewItemEventArgs e)
        {
            RacingCarCard item = e.DisplayItem as RacingCarCard;

            // Null-conditional comparison: with no event in progress the left side is null, so no
            // card with a real CarID is marked.
            bool isCarOfCurrentEvent = _eventCarInfo?.Data.CarID == _projectReports[e.ItemIndex].Data.CarID;

            item.SetContent(_projectReports[e.ItemIndex],
                            _playerLevel,
                            isCarOfCurrentEvent);

            item.Index = e.ItemIndex;

            // Even-indexed cards are placed 85 units further left than odd ones.
            if (e.ItemIndex % 2 == 0)
            {
                item.AnchorBounds = new Rectangle(-85f, 0f, item.AnchorBounds.Width, item.AnchorBounds.Height);
            }
            else
            {
                item.AnchorBounds = new Rectangle(0f, 0f, item.AnchorBounds.Width, item.AnchorBounds.Height);
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // Arguments of another type, or none, leave any stored preselection unchanged.
            CarCenterArgs args = e.Param as CarCenterArgs;
            if (args != null)
            {
                _preselectedCar = args.CarID;
            }
            // The level is read once per push and used for every card and details view until the
            // next push.
            _playerLevel = GameDll.World.GetPlayerProfile().Level;
            // Runs after _preselectedCar and _playerLevel are stored, so a refresh from this tab
            // selection already sees both.
            _tabsContainer.SelectTab(0);
            _tutoListHelper.Init(Interactions, _carViewList, MenusTypes.CAR_CENTER_LIST);
            Interactions?.StateChanged(MenusTypes.CarCenter, MenuInteractions.MenuStates.Shown);
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Closing before removal restores the menu, background and freemium layers that the
            // overlay hid.
            if (_carDetails.Visible)
            {
                CloseDetails();
            }

            Root?.LayerPopUps.RemoveChild(_carDetails);

            Interactions?.StateChanged(MenusTypes.CarCenter, MenuInteractions.MenuStates.Hidden);
            _tutoListHelper.Clear();
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            // Pops the menus above the HUD before closing the details, the reverse of the order
            // CloseAll uses.
            MenuStack.PopAllAbove(typeof(HUD.HUD));
            if (_carDetails.Visible)
            {
                CloseDetails();
            }
        }
    }
}
