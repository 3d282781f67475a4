/*
 * Lists the player's cars of one car class next to the current race of a campaign chapter, and
 * launches that race with the car the player picks. Init builds a centred window with a scrolling
 * list of cars on the right, a masked race-info panel on the left, a footer of class tabs, and a
 * full-screen car details popup on the popup layer. OnPush or a tab change runs FilterItems, which
 * looks up the race into _raceInformations and rebuilds _projectReports. The size of
 * _projectReports sets the list's item count, and OnItemData fills each visible row on demand.
 * Tapping a row sets _selectedIndex, and the left panel's race button hands that car and the race
 * to LaunchRacing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Progression;
using Game.Utils.Extensions;

using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Controls;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.Shop;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Bridges;
using Game.Utils;

namespace UserInterface.Menus.Racing
{
    public class SeriesSelectionMenu : MenuBase
    {
        /// <summary>
        /// Window that frames the whole menu; every panel is added to its content container.
        /// </summary>
        private TopBarWindow _window;
        /// <summary>
        /// Black sprite covering the full viewport, added before the window so it sits beneath it.
        /// </summary>
        private RectangleSprite _blocker;

        private ContainerControl _footer;
        private ContainerControl _leftPanel;
        private ContainerControl _rightPanel;

        private CarClassTabsContainer _tabsContainer;
        private ScrollingList _carListView;
        private SeriesLeftPanel _seriesLeftPanel;

        /// <summary>
        /// Popup that is parented to Root.LayerPopUps rather than to this menu, so OnPop has to
        /// remove it explicitly.
        /// </summary>
        private CarProjectDetailsView _carDetails;

        private PlayerProgressionComponent _progressionComponent => PlayerProgressionComponent.SafeLoader.Client;
        /// <summary>
        /// Index of the car whose details popup is open, or -1 when none is open. ShowCarDetails
        /// sets it, CloseDetails resets it, and SelectNext and SelectPrevious step it.
        /// </summary>
        private int _currentCarIndex = -1;
        /// <summary>
        /// Cars of the current class, rebuilt by FilterItems. List rows map to it by position, so
        /// row i shows _projectReports[i].
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _projectReports = new List<PlayerProgressionComponent.ICarInfo>();

        /// <summary>
        /// The right panel starts this far from the content's left edge and takes the width that
        /// remains.
        /// </summary>
        const float _rightPanelMargin = 605.0f;
        const float _footerHeight = 80.0f;

        /// <summary>
        /// Negative horizontal spacing, so neighbouring grid cells overlap by 55 units.
        /// </summary>
        const float _itemsSpacing = -55.0f;
        const float _itemsVSpacing = 3.0f;

        ChapterType _campaignType;
        string _currentClass = null;

        /// <summary>
        /// Index into _projectReports of the car chosen for racing; -1 means none is chosen and
        /// StartRace refuses to launch.
        /// </summary>
        int _selectedIndex = -1;

        /// <summary>
        /// Chapter, chapter progression and race for the current class, or null when no race was
        /// found. It is passed by ref to the rows and to the left panel.
        /// </summary>
        private Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> _raceInformations = null;

        public SeriesSelectionMenu() : base()
        {
        }

        protected override void Init()
        {
            base.Init();

            Rectangle viewport = LocalViewport;

            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.000001f;
            _blocker.Name = "blocker";
            AddChild(_blocker);

            //Creates the center container
            ContainerControl centerContainer = new ContainerControl();
            // The container fills the viewport below the HUD top bar, and the window is centred
            // inside it.
            centerContainer.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            centerContainer.X = viewport.X;
            centerContainer.Y = viewport.Y + HUD.HUD.topBarHeight;
            centerContainer.MouseEnabled = false;
            centerContainer.Name = "CenterContainer";
            AddChild(centerContainer); //Add to stage

            //Create window
            Vector2 windowSize = MenuUtils.GetMenuSize(viewport, 0, 0);
            _window = new TopBarWindow(windowSize.X, windowSize.Y, "menu.RACING_CAMPAIGN".LocString(), TopBarWindow.Style.LargeMenu, 0, false, false);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            _window.Name = "window";
            centerContainer.AddChild(_window);
            _window.content.Name = "WindowContent";

            CreateRightPanel();

            //creates the left panel
            _seriesLeftPanel = new SeriesLeftPanel(_window.content.AnchorBounds.Height - _footerHeight - 60f);
            _window.content.AddChild(_seriesLeftPanel);
            RectangleSprite panelMask = new RectangleSprite(new Rectangle(0, 0, _seriesLeftPanel.AnchorBounds.Width, _window.content.AnchorBounds.Height - _footerHeight), Color32.Black, Color32.Black);
            panelMask.MouseEnabled = panelMask.MouseChildren = false;
            _seriesLeftPanel.Mask = panelMask;
            _window.content.AddChild(panelMask);

            CreateFooter();

            // Created hidden at full viewport size; ShowCarDetails reveals it.
            _carDetails = new CarProjectDetailsView(viewport.Width, viewport.Height, Root.GetBridge<PlayerProfileBridge>(),
               Interactions);

            _carDetails.X = viewport.X;
            _carDetails.Y = viewport.Y;

            _carDetails.Visible = false;
            Root.LayerPopUps.AddChild(_carDetails);
        }

        protected override void OnResize(object sender, System.EventArgs e)
        {
            base.OnResize(sender, e);

            // Keeps the popup aligned with the viewport origin whenever the menu is resized.
            _carDetails.X = LocalViewport.X;
            _carDetails.Y = LocalViewport.Y;

            _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
        }

        private void CreateRightPanel()
        {
            _rightPanel = new ContainerControl();
            // Height leaves room for the footer. For example, with content 1600 wide the panel is
            // 995 wide, placed at x = 605.
            _rightPanel.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width - _rightPanelMargin, _window.content.AnchorBounds.Height - _footerHeight);
            _rightPanel.X = _rightPanelMargin;
            _window.content.AddChild(_rightPanel);

            //initialize the grid
            GridLayout vLayout = new GridLayout();
            vLayout.HSpacing = _itemsSpacing;
            vLayout.VSpacing = _itemsVSpacing;
            vLayout.HAnchor = HorizontalAnchor.Right;
            vLayout.VAnchor = VerticalAnchor.Top;
            vLayout.CellWidth = 0.37f;
            vLayout.CellHeight = 0.5f;

            //init list view
            ///////////////////////////// Adding the racing series list
            Rectangle innerBounds = new Rectangle(0, 0, _rightPanel.AnchorBounds.Width - 45, _rightPanel.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0, 0, _rightPanel.AnchorBounds.Width, _rightPanel.AnchorBounds.Height);

            //create a mask
            int bufUnscrollMask = 80;
            // The mask is 80 units wider than the panel and shifted 80 to the left, so content
            // drawn up to 80 units left of the panel is not clipped.
            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _rightPanel.AnchorBounds.Width + bufUnscrollMask, _rightPanel.AnchorBounds.Height), Color32.Black, Color32.Black);
            mask.MouseEnabled = mask.MouseChildren = false;
            mask.X = -bufUnscrollMask;

            _carListView = new ScrollingList(typeof(SeriesRaceEntry))
            {
                Layout = vLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };

            _carListView.X = 0;
            _carListView.Y = -5;

            _rightPanel.AddChild(mask);
            _rightPanel.AddChild(_carListView);
        }

        private void OnItemData(object sender, ListViewItemEventArgs e)
        {
            // Rows are reused, so each call resets the selection flag and content from the data
            // index instead of keeping the previous values.
            var item = e.DisplayItem as SeriesRaceEntry;
            item.Selected = e.ItemIndex == _selectedIndex;
            item.SetContent(_projectReports[e.ItemIndex], ShowCarDetails, OnItemTap, ref _raceInformations);

            // Even rows sit at x = 0 and odd rows are pushed right by 80 (the footer height
            // value), giving a staggered column. For example, row 3 gives 3 % 2 = 1 and lands at x
            // = 80.
            if (e.ItemIndex % 2 == 0)
            {
                item.AnchorBounds = new Rectangle(0, 0, item.AnchorBounds.Width, item.AnchorBounds.Height);
            }
            else
            {
                item.AnchorBounds = new Rectangle(_footerHeight, 0, item.AnchorBounds.Width, item.AnchorBounds.Height);
            }

            // Tells the list the row's bounds changed, so its layout accounts for the offset.
            _carListView.UpdateItemSize(item);
        }

        private void CreateFooter()
        {
            _footer = new ContainerControl();
            // Full content width and 80 high, anchored to the bottom of the content.
            _footer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _footerHeight);
            _footer.AnchorReference = AnchorReference.Parent;
            _footer.HAnchor = HorizontalAnchor.Center;
            _footer.VAnchor = VerticalAnchor.Bottom;
            _footer.Padding = new Borders(0, 0, 20, 0);
            _window.content.AddChild(_footer);

            //footer background
            RectangleSprite darkFooterBg = new RectangleSprite(_footer.AnchorBounds, Color32.Black, Color32.Black);
            darkFooterBg.Alpha = 0.75f;
            darkFooterBg.Name = "darkFooterBg";
            _footer.AddChild(darkFooterBg);

            // Tabs are 40 units narrower than the footer and placed at x = 20, leaving 20 on each
            // side. Selecting a tab calls OnTabSelected.
            _tabsContainer = new CarClassTabsContainer(_window.content.AnchorBounds.Width - 40, _footerHeight, 20f, false);
            _tabsContainer.TabSelected += OnTabSelected;
            _tabsContainer.X = 20f;
            _footer.AddChild(_tabsContainer);
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Only a TrialsMenuArg sets the class and campaign type. Any other parameter leaves
            // the list as it was.
            TrialsMenuArg campaign = e.Param as TrialsMenuArg;
            if (campaign != null)
            {
                _currentClass = campaign.CarClassID;
                _campaignType = campaign.CampaignType;
                // Selects the tab for the requested class before filtering, so the footer matches
                // the listed cars.
                _tabsContainer.SelectTab(campaign.CarClassID);

                FilterItems();
            }
        }

        protected override void OnPop(object sender, System.EventArgs e)
        {
            // Closing the details first restores the layers that ShowCarDetails hid.
            if (_carDetails.Visible == true)
            {
                CloseDetails();
            }

            Root.LayerPopUps.RemoveChild(_carDetails);
            base.OnPop(sender, e);
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            // Every handler added here is removed in UnregisterBaseListeners; both methods use the
            // controls built in Init.
            _window.closeButton.TouchTap += OnClose;
            _carListView.ItemData += OnItemData;
            _carDetails.closeButton.onClick += CloseDetails;

            _seriesLeftPanel.RaceButton.onClick += StartRace;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            _window.closeButton.TouchTap -= OnClose;
            _carListView.ItemData -= OnItemData;
            _carDetails.closeButton.onClick -= CloseDetails;

            _seriesLeftPanel.RaceButton.onClick -= StartRace;
        }

        void StartResearch(string carProjectId)
        {
        }

        void SpeedUpResearch(string carProjectId)
        {
        }

        void ClaimCar(string carProjectId)
        {
            // Only reports a button press to the tutorial interactions; no car is claimed here.
            Interactions.StateChanged(Game.Tutorial.MenusTypes.CarProjectRacingCampaign, MenuInteractions.MenuStates.ButtonPressed);
        }

        void Find(ITask task)
        {
            // A Hint redirects to its menu on the stage captured before closing. Otherwise an
            // AltHint opens the shop on its tab and building. With neither hint, nothing happens.
            if (task.Hint != null)
            {
                Stage stage = Stage;

                // The menu stack and stage are read into locals first, because CloseWindow removes
                // this menu before the redirect or push runs.
                CloseWindow(true);
                Redirector.Redirect(task.Hint.Data.MenuID, task.Hint, stage, false);
            }
            else if (task.AltHint != null)
            {
                MenuStack stack = Root.MenuStack;

                CloseWindow(true);

                stack.Push(typeof(ShopMenu), new ShopMenuArg()
                {
                    tabID = task.AltHint.MenuTypeID,
                    buildingID = task.AltHint.Id
                });
            }
        }

        public override void OnBackKeyPress()
        {
            // The back key closes the details popup if it is open; otherwise it closes the menu.
            if (_carDetails.Visible == true)
            {
                CloseDetails();
            }
            else
            {
                CloseWindow();
            }
        }

        private void CloseWindow(bool fromRedirect = false)
        {
            if ((_carDetails != null) && (_carDetails.Visible == true))
            {
                CloseDetails();
            }

            // A redirect pops every menu above the HUD, whereas a normal close pops only this
            // menu.
            if (fromRedirect == true)
            {
                MenuStack.PopAllAbove(typeof(HUD.HUD));
            }
            else
            {
                MenuStack.Pop();
            }
        }

        void SelectNext()
        {
            // Wraps forward. With 4 reports, index 3 becomes 0, and -1 becomes 0. It needs at
            // least one report.
            _currentCarIndex = (_currentCarIndex + 1) % _projectReports.Count;
        }

        void SelectPrevious()
        {
            // Wraps backward. With 4 reports, 0 or -1 becomes 3.
            --_currentCarIndex;

            if (_currentCarIndex < 0)
                _currentCarIndex = _projectReports.Count - 1;
        }

        private void StartRace()
        {
            // While _raceInformations is null the list is empty, so no row can be tapped and
            // _selectedIndex stays -1. That keeps the launch branch from reading a null tuple.
            if (_selectedIndex == -1)
            {
                Root.FloatingText.SendFloatingText("//SELECT A CAR");
            }
            else
            {
                Car carSelected = _projectReports[_selectedIndex].Data;
                if (carSelected != null)
                {
                    // Launches with the chapter (Item1) and race (Item3); the chapter progression
                    // (Item2) is not used here.
                    LaunchRacing(carSelected, _raceInformations.Item1, _raceInformations.Item3);
                }
            }
        }

        private void CloseDetails()
        {
            _currentCarIndex = -1;
            Interactions?.StateChanged(Game.Tutorial.MenusTypes.CarProjectDetail, MenuInteractions.MenuStates.Hidden);

            _carDetails.Hide();

            // Undoes the layer hiding done by ShowCarDetails.
            Root.LayerFreemiumBar.Visible = true;
            Root.LayerMenus.Visible = true;
            Root.LayerBackground.Visible = true;
        }

        private void OnItemTap(SeriesRaceEntry item)
        {
            if (!item.IsLocked)
            {
                // Only the selected row may carry the highlight, so all visible rows are cleared
                // before the tapped one is marked. Rows off screen take their highlight from
                // _selectedIndex in OnItemData.
                UnSelectAll();
                _selectedIndex = _carListView.GetItemIndex(item);
                // Keeps the list's own selected value in step with _selectedIndex.
                _carListView.Value = _selectedIndex;
                item.Selected = true;
            }
            else
            {
                Root.FloatingText.SendFloatingText("//CAR IS LOCKED");
            }
        }

        private void ShowCarDetails(SeriesRaceEntry item)
        {
            int index = _carListView.GetItemIndex(item);
            _currentCarIndex = index;

            // Locked cars still show their details; only unlocked cars get the upgrade view.
            _carDetails.Show();

            if (!item.IsLocked)
            {
                _carDetails.ShowUpgrade();
            }

            Interactions?.StateChanged(Game.Tutorial.MenusTypes.CarProjectDetail, MenuInteractions.MenuStates.Shown);

            // Hides the freemium bar, menu and background layers while the full-screen popup is
            // open; CloseDetails makes them visible again.
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }

        private void UnSelectAll()
        {
            // Only rows currently on screen exist as display objects, so these are the only ones
            // that need clearing.
            DisplayObject[] displayedItems = _carListView.GetDisplayedItems();
            int length = displayedItems.Count();
            for (int i = 0; i < length; i++)
            {
                SeriesRaceEntry rtItem = displayedItems.ElementAt(i) as SeriesRaceEntry;
                rtItem.Selected = false;
            }
        }

        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        private void UpdateRaceInformation(string carClass)
        {
            // filter car class
            _currentClass = carClass;

            //We need to know which was the last race
            var proc = GameApplication.Instance.World.GetRacingProgression();
            // Uses the first chapter of type Daily in the table, whatever _campaignType holds, and
            // takes the last race the player has unlocked in it.
            var racingCampaign = RaceChapters.Table.FirstOrDefault(rc => rc.Type == ChapterType.Daily);
            var raceIndex = proc.GetLastRaceIndexUnlocked(racingCampaign.RaceChapterID);

            _raceInformations = proc.GetRaceInformations(racingCampaign.RaceChapterID, raceIndex);
        }

        private void FilterItems()
        {
            UpdateRaceInformation(_currentClass);
            // Any earlier choice is dropped, because indexes refer to the old list.
            _selectedIndex = -1;

            if (_raceInformations != null)
            {
                // The left panel is refreshed only when a race was found. Otherwise the list is
                // emptied and the panel keeps its earlier contents.
                _seriesLeftPanel.UpdateLeftPanel(_currentClass, ref _raceInformations);

                var progression = GameDll.World.GetPlayerProgression();
                // Only cars whose class id matches the selected tab are listed; _selectedIndex is
                // reset above, so a new tap is needed before racing.
                _projectReports = progression.CarInfos.Where(cp => cp.Data.CarClass.Id == _currentClass).ToList();
                // Setting the count makes the list request rows through OnItemData.
                _carListView.ItemCount = _projectReports.Count;
            }
            else
            {
                _carListView.ItemCount = 0;
            }
        }

        private void OnTabSelected(int index, CarClass carClass)
        {
            // The tab's class becomes the filter. FilterItems repeats the race lookup and the
            // panel update, then rebuilds the car list.
            _currentClass = carClass.CarClassID;

            UpdateRaceInformation(_currentClass);
            _seriesLeftPanel.UpdateLeftPanel(_currentClass, ref _raceInformations);

            FilterItems();
        }

        private void LaunchRacing(Car carSelected, RaceChapter raceChapter, Race race)
        {
            // Stage is read before the pop, and the racing progression comes from its world.
            Stage stage = Stage;
            MenuStack.Pop(); //can't show LoadingMenu otherwise there is a weird flicks on Loading screen when the menu closes

            //We need to know which was the last race
            var proc = stage.World.GetRacingProgression();
            if (proc != null)
            {
                // The race config carries the car, chapter, race index and racing mode. If no
                // racing progression is found, the menu is still popped but no race starts.
                RacingProgression.RacingConfig stageSelected = new RacingProgression.RacingConfig();
                stageSelected.carId = carSelected.CarID;
                stageSelected.chapterId = raceChapter.RaceChapterID;
                stageSelected.raceIndex = race.Index;
                stageSelected.racingMode = race.RacingMode;

                proc.LaunchRace(stageSelected);
            }
        }
    }
}
