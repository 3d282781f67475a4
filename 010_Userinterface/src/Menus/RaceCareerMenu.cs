/*
 * Builds and runs the career screen for the race series. Init picks the last campaign of Series
 * type and builds the header with a completion percentage, one tab per chapter, a swipeable map
 * list with one page per chapter, a right-hand race details panel, a trophies button, a
 * full-screen car selection view and a reward box. OnPush fills the list, applies any chapter
 * passed in the menu arguments, may offer a practice-track dialog after repeated failures, then
 * syncs tab and page and opens claimable chapter rewards. Taps, drags and scroll ends keep
 * _selectedTab, the list's Value, _currentChapter and _currentRace in step, sliding the panel out
 * while the list moves and back in when it stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CareerMenu;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing;
using UserInterface.Popups;
using UserInterface.Popups.LevelUp;
using UserInterface.Popups.Race;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Color32 = Ixtarex.Engine.Color32;
using Rectangle = Ixtarex.Engine.UI.Flash.Geom.Rectangle;

namespace UserInterface.Menus
{
    /// <summary>
    /// Stays on the menu stack while the car view, popups and car center open above or beside it;
    /// most state lives in the fields below and is rewritten by the tab, drag and scroll handlers.
    /// </summary>
    public class RaceCareerMenu : MenuBase
    {
        /// <summary>
        /// Copy of the current chapter's race list, rebuilt each time _currentChapter changes.
        /// </summary>
        private List<Race> _races = new List<Race>();
        /// <summary>
        /// Every campaign copied from the campaign table in Init; only used to pick
        /// _currentCampaign.
        /// </summary>
        private List<RaceCampaign> _campaign = new List<RaceCampaign>();

        private TopBarWindow _window;

        private ContainerControl _headerContainer;
        private ContainerControl _pcentCompletionContainer;
        private TextBase _pcentCompletionLabel;
        private TextBase _pcentCompletionValue;

        /// <summary>
        /// Arguments of the latest push; null when the push passed none or passed another type.
        /// ClaimRewards and OnContinue read its chapter list.
        /// </summary>
        private RaceCareerMenuArgs _params;

        /// <summary>
        /// Viewport-sized black rectangle behind the window with a tiny non-zero alpha; tapping it
        /// closes the menu just as the close button does.
        /// </summary>
        private RectangleSprite _blocker;
        private LevelUpUnlockBox _levelUpUnlockBox;
        private ContainerControl _raceContainer;
        private List<RaceChapter> _raceChapters;
        private List<RaceEntryPointTab> _tabList;
        /// <summary>
        /// Index of the selected chapter tab, which is also a page index in _racesMapList because
        /// the list has one page per chapter.
        /// </summary>
        private int _selectedTab;
        private const float _raceContainerMargin = 20f;

        /// <summary>
        /// Id of the race button the tutorial wants highlighted, empty when there is none; page
        /// changes remove and re-apply the highlight using this id.
        /// </summary>
        string _tutoHilightName = string.Empty;

        /// <summary>
        /// Distance the details panel moves right when it is hidden, and the offset it starts from
        /// before sliding back in.
        /// </summary>
        private const float _rightPanelWidth = 500f;
        private const float _headerHeight = 82f;

        private RaceCampaign _currentCampaign;
        private RaceChapter _currentChapter;
        private Race _currentRace;
        /// <summary>
        /// _currentRace as it was when the start button was touched; car filtering and the race
        /// config use this value rather than the live selection.
        /// </summary>
        private Race _currentRaceAtStartRace;


        private Car _currentCar;
        private int _currentCarIndex;
        
        /// <summary>
        /// Cars the captured race accepts, strongest power rating first; the first one opens the
        /// car view.
        /// </summary>
        private List<PlayerProgressionComponent.ICarInfo> _cars;

        private RacingProgression _racingProgression;
        private RaceDetailsPanel _rightDetailsPanel;
        private Tween _rightDetailsPanelTween;
        private RaceCareerTrophiesButton _trophyBtn;
        /// <summary>
        /// Resting X of the details panel, computed once in Init; every tween that shows the panel
        /// returns to it.
        /// </summary>
        private float _rightPanelX;
        private ScrollingList _racesMapList;
        private CarProjectDetailsView _carDetails;

        public RaceCareerMenu() 
        { 
            IsKeepingBelowVisible = true; 
        }

        /// <summary>
        /// Back closes the car view first when it is open, letting it handle its own back step;
        /// otherwise this menu leaves the stack.
        /// </summary>
        public override void OnBackKeyPress()
        {
            if (_carDetails.Visible)
                _carDetails.OnBack();
            else
                MenuStack.Pop();
        }

        protected override void Init()
        {
            base.Init();
            Rectangle viewPort = LocalViewport;
            // Progression comes from the stage's world and feeds every later step of Init.
            _racingProgression = GameExt.GetRacingProgression(this.Stage.World);
            // All campaigns are scanned; when several are of Series type, the last one found
            // becomes _currentCampaign.
            _campaign = RaceCampaigns.Table.ToList();
            for (int i = 0; i < _campaign.Count; i++)
                if (_campaign[i].Type == ChapterType.Series)
                    _currentCampaign = _campaign[i];

            // Chapters of that campaign drive the tabs, the map pages and the panel content.
            _raceChapters = _currentCampaign.ChaptersList;

            _blocker = new RectangleSprite(viewPort, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.000001f;
            AddChild(_blocker);

            ContainerControl centeringContainer = new ContainerControl();
            // Area below the HUD top bar that holds the window; it takes no touches itself.
            centeringContainer.AnchorBounds = new Rectangle(0, 0, viewPort.Width, viewPort.Height - HUD.HUD.topBarHeight);
            centeringContainer.X = viewPort.X;
            centeringContainer.Y = viewPort.Y + HUD.HUD.topBarHeight;
            centeringContainer.MouseEnabled = false;
            AddChild(centeringContainer);


            Ixtarex.Engine.Vector2 size = MenuUtils.GetMenuSize(viewPort, 0f, 0f);
            _window = new TopBarWindow(size.X, size.Y, "menu.CAREER".LocString(), TopBarWindow.Style.LargeMenu)
            { AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport, HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER, VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER };
            _window.closeButton.TouchTap += OnClose;
            centeringContainer.AddChild(_window);

            // Order matters: CreateTabBar needs the header from CreateHeader and sets
            // _currentChapter and _currentRace, which the panel and list rely on later.
            CreateHeader();
            CreateTabBar();
            CreateRaceContainer();


            _rightDetailsPanel = new RaceDetailsPanel(_window.content.AnchorBounds.Width * 0.28f, _window.content.AnchorBounds.Height * 0.96f, true);
            // Panel is 28% of the content width and rests with a 1% gap on the right; with content
            // 1800 wide it is 504 wide and X = 1800 - 509.04 = 1290.96.
            _rightPanelX = _rightDetailsPanel.X = _window.content.AnchorBounds.Width - _rightDetailsPanel.AnchorBounds.Width * 1.01f;
            // Centred vertically in the content, then raised by 10.
            _rightDetailsPanel.Y = -10 + _window.content.AnchorBounds.Height * 0.5f - _rightDetailsPanel.AnchorBounds.Height * 0.5f;

            _rightDetailsPanel.SetGoToCarCenterBtnAction(GoToCarCenter);
            // A start tap runs ShowCarSelection; the TouchBegin handler attached below runs on the
            // same press and captures the race first.
            _rightDetailsPanel.SetStartBtnAction(ShowCarSelection);
            _window.content.AddChild(_rightDetailsPanel);
            _rightDetailsPanel.StartRaceBtn.TouchBegin += OnStartBtnTouchBegin;

            _trophyBtn = new RaceCareerTrophiesButton();
            // Trophy button sits at the bottom edge of the content area and shows the current
            // trophy total.
            _trophyBtn.Y = _window.content.AnchorBounds.Height - _trophyBtn.Height;
            _trophyBtn.TrophyAmount = _racingProgression.GetNbTrophies();
            _trophyBtn.TouchTap += OnTrophiesClicked;
            _window.content.AddChild(_trophyBtn);

            // The car view covers the whole viewport and is added to the pop-up layer, not to this
            // menu, so OnResize and OnPop position and remove it by hand.
            _carDetails = new CarProjectDetailsView(viewPort.Width, viewPort.Height, Root.GetBridge<Bridges.PlayerProfile.PlayerProfileBridge>(), Interactions)
            {
                X = viewPort.X,
                Y = viewPort.Y,
                Visible = false
            };

            Root.LayerPopUps.AddChild(_carDetails);

            _blocker.TouchTap += OnClose;

            // Reward box starts hidden, without its close button, so only its continue button
            // (OnContinue) dismisses it.
            _levelUpUnlockBox = new LevelUpUnlockBox(LevelUpUnlockBox.RecapBoxMode.levelUp);
            _window.Parent.AddChild(_levelUpUnlockBox);
            _levelUpUnlockBox.AnchorReference = Ixtarex.Engine.UI.Layout.AnchorReference.Viewport;
            _levelUpUnlockBox.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.CENTER;
            _levelUpUnlockBox.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER;
            _levelUpUnlockBox.Visible = false;
            _levelUpUnlockBox.CloseButton.Visible = false;
        }

        private void OnStartBtnTouchBegin(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Captures the race shown at touch start for ShowCarSelection and OnCarDetailReady.
            _currentRaceAtStartRace = _currentRace;
        }

        /// <summary>
        /// Called at the end of OnPush. It acts only when the arguments mark a reward as claimable,
        /// clearing that flag first so the box opens once. Rewards of every chapter in the
        /// arguments that has a completion reward are merged into one table, shown and animated;
        /// the actual claim waits for OnContinue.
        /// </summary>
        private void ClaimRewards()
        {
            if (_params != null && _params.ChapterRewardClaimable)
            {
                _params.ChapterRewardClaimable = false;
                _levelUpUnlockBox.Visible = true;
                _levelUpUnlockBox.ContinueButton.TouchTap += OnContinue;
                var rewards = new Game.Utils.TokenTables.BaseTokenTable();
                for (int i = 0; i < _params.Chapters.Count; i++)
                {
                    if (_params.Chapters[i].CompletitionRewardVal != null)
                    {
                        rewards.FastAdd(_params.Chapters[i].CompletitionRewardVal.GetRewards(true));
                    }
                }
                _levelUpUnlockBox.SetContent(rewards);
                _levelUpUnlockBox.StartAnimation();
            }
        }

        /// <summary>
        /// Hides the box and claims the completion reward of each chapter in the arguments that has
        /// one, the same set that ClaimRewards displayed.
        /// </summary>
        private void OnContinue(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            _levelUpUnlockBox.Visible = false;
            RacingProgression rp = GameExt.GetRacingProgression(Game.GameDll.World);
            for (int i = 0; i < _params.Chapters.Count; i++)
            {
                if (_params.Chapters[i].CompletitionRewardVal != null)
                {
                    _racingProgression.ClaimChapterCompletitionReward(_params.Chapters[i].Id);
                }
            }
        }

        private void OnTrophiesClicked(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // Opens the career rewards popup; the close listener then refreshes the notification
            // count on the trophy button.
            Root?.PopupManager.ShowPopup(new PopupData(typeof(PopupCareerRewards), null) { closeOnBackButton = true });
            Root.PopupManager.CurrentPopupClose += OnCloseTrophyRewardsPopup;
        }

        private void OnCloseTrophyRewardsPopup(PopupEventArgs e)
        {
            // Unsubscribes first so the handler runs once for each popup opened.
            Root.PopupManager.CurrentPopupClose -= OnCloseTrophyRewardsPopup;
            UpdateRewardsNotification();
        }

        private void GoToCarCenter()
        {
            MenuStack.Push(typeof(CarCenterV2));
        }

        protected override void Destroy()
        {
            // Drops the two close handlers, which UnregisterBaseListeners also removes.
            _blocker.TouchTap -= OnClose;
            _window.closeButton.TouchTap -= OnClose;
            base.Destroy();
        }

        /// <summary>
        /// Filters the player's cars by whether the race captured at touch start accepts them with
        /// the current campaign and progression, sorted by power rating high to low. When no car
        /// qualifies, nothing opens. Otherwise this menu stops taking input, the car view is filled
        /// with the strongest car at the player's level and shown, and the freemium, menu and
        /// background layers are hidden until CloseDetails restores them.
        /// </summary>
        private void ShowCarSelection() 
        {
            PlayerProgressionComponent progression = GameExt.GetPlayerProgression(GameDll.World);
            _cars = progression.CarInfos
                               .Where(c => _currentRaceAtStartRace.IsValidForCar(c.Data, _currentCampaign, _racingProgression))
                               .OrderByDescending(c => c.Stats.ToPowerRating())
                               .ToList();
            
            if (_cars.Count == 0)
            {
                return;
            }
            
            // Input is turned off for this menu while the car view is open; CloseDetails turns it
            // back on.
            MouseChildren = MouseEnabled = false;
            // OnReady tells when the view's content is ready; OnCarDetailReady unsubscribes itself
            // and passes the race config then.
            _carDetails.OnReady += OnCarDetailReady;
            _carDetails.closeButton.TouchTap += CloseAll;
            
            int playerLevel = ProfileComponentsExtension.GetPlayerProfile(GameDll.World).Level;
            _carDetails.SetContent(_racingProgression.GetCarInfo(_cars[0].Data.CarID), false, playerLevel);
            _carDetails.Show();
            // The view's own close path returns through CloseDetails, while its close button goes
            // through CloseAll, which also pops menus.
            _carDetails.OnCloseDetails = CloseDetails;
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
            
            Interactions.StateChanged(MenusTypes.RaceCareerCarSelection, MenuInteractions.MenuStates.Shown);
        }

        /// <summary>
        /// The car view is not a child of this menu, so it is moved to the viewport origin and
        /// resized to the viewport here.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            if (_carDetails != null)
            {
                _carDetails.X = LocalViewport.X;
                _carDetails.Y = LocalViewport.Y;
            }

            _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
        }
        

        /// <summary>
        /// Same filter ShowCarSelection applies to the player's cars.
        /// </summary>
        bool ValidRaceForCar(PlayerProgressionComponent.ICarInfo c) => _currentRaceAtStartRace.IsValidForCar(c.Data, _currentCampaign, _racingProgression);
        
        private void OnCarDetailReady()
        {
            // Content isn't ready now, set parameters not progression right away but when car detail are ready.
            _carDetails.OnReady -= OnCarDetailReady;

            // Config names the chapter, race index and racing mode; the chapter comes from
            // _currentChapter and the index and mode from the captured race.
            var param = new RacingProgression.RacingConfig();
            param.chapterId = _currentChapter.RaceChapterID;
            param.raceIndex = _currentRaceAtStartRace.Index;
            param.racingMode = _currentRaceAtStartRace.RacingMode;
            _carDetails.ShowCarSelection(_racingProgression, param, _currentRaceAtStartRace, _currentCampaign);
        }

        /// <summary>
        /// Closes the car view, reports car selection as hidden, then pops every menu above the
        /// HUD, this one included.
        /// </summary>
        private void CloseAll(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            CloseDetails();
            Interactions.StateChanged(MenusTypes.RaceCareerCarSelection, MenuInteractions.MenuStates.Hidden);
            MenuStack.PopAllAbove(typeof(HUD.HUD));
        }

        /// <summary>
        /// Restores input and the layers hidden by ShowCarSelection, empties the car view's stack
        /// and hides it. ShowCarSelection adds CloseAll on each open, so detaching it here keeps
        /// handlers from piling up.
        /// </summary>
        private void CloseDetails()
        {
            MouseChildren = MouseEnabled = true;
            
            if (_carDetails != null)
            {
                _carDetails.closeButton.TouchTap -= CloseAll;
            }
            _carDetails.EmptyStack();
            _carDetails.Hide();

            // Layers are restored only while Root exists.
            if (Root != null)
            {
                Root.LayerFreemiumBar.Visible = true;
                Root.LayerMenus.Visible = true;
                Root.LayerBackground.Visible = true;
            }
        }

        /// <summary>
        /// Builds one tab per chapter and locks any tab whose first race needs more trophies than
        /// the player has. The selected default is the last unlocked chapter whose first race is
        /// valid or only missing tokens, with index 0 when none qualifies. That chapter becomes
        /// _currentChapter, and its last unlocked race becomes _currentRace.
        /// </summary>
        private void CreateTabBar()
        {
            ContainerControl tabContainer = new ContainerControl();
            // Tab strip is the header width minus 830 wide and 82 - 20 = 62 tall.
            tabContainer.AnchorBounds = new Rectangle(0, 0, _headerContainer.AnchorBounds.Width - 830, _headerContainer.AnchorBounds.Height - _raceContainerMargin);

            int count = _raceChapters.Count();
            float tabWidth = tabContainer.AnchorBounds.Width / count;
            // Ends as the smaller of the per-chapter share and 85: a 700-wide strip with 5
            // chapters gives 140, capped to 85, and with 12 chapters gives 58.33.
            tabWidth = tabWidth < 85 ? tabContainer.AnchorBounds.Width / count : 85;

            _tabList = new List<RaceEntryPointTab>();
            int firstValidTabIndex = 0;

            for (int i = 0; i < count; i++)
            {
                //Create tab and position it
                RaceEntryPointTab tab = new RaceEntryPointTab(tabWidth, 60, 40);
                // SetContent receives the 1-based position i + 1.
                tab.SetContent(i + 1);
                tab.TouchTap += OnTapTab;
                tabContainer.AddChild(tab);
                _tabList.Add(tab);

                //Lock tabs whose trophy requirement is not met
                Race.EInvalidRaceReason reason;
                // Only the chapter's first race decides whether the tab is usable. MissingToken (only the key tokens lacking)
                // still counts as valid here.
                reason = _raceChapters[i].RaceList[0].ValidateRequirement(_raceChapters[i], _racingProgression);
                // Used only for unlocked tabs: a tab locked by trophies never becomes the default,
                // even when its first race is valid.
                bool valid = reason == Race.EInvalidRaceReason.None || reason == Race.EInvalidRaceReason.MissingToken;
                if (_raceChapters[i].RaceList[0].TrophyRequired > _racingProgression.GetNbTrophies())
                {
                    tab.Locked = true;
                }
                else if (valid)
                {
                    firstValidTabIndex = i;
                }
            }
            
            // Selecting the default tab here gives OnPush a starting _selectedTab when no chapter
            // is requested.
            _tabList[firstValidTabIndex].Selected = true;
            _selectedTab = firstValidTabIndex;

            _currentChapter = _raceChapters[firstValidTabIndex];
            _races = _currentChapter.RaceList.ToList();
            // Progression supplies the last unlocked race index for the chapter; it must lie
            // within the chapter's race list.
            _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];

            //Set layout
            HorizontalLayout layout = new HorizontalLayout();
            // Tabs are spaced by 5, right-aligned and vertically centred in the strip, which then
            // sits 10 in from the header's top-left.
            layout.HSpacing = 5;
            layout.HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT;
            layout.VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.CENTER;
            layout.Container = tabContainer;
            layout.UpdateLayout();

            tabContainer.Y = 10;
            tabContainer.X = 10;
            _headerContainer.AddChild(tabContainer);
        }

        /// <summary>
        /// Header strip across the content: a 70% black band, a 72-tall tinted band inset 5 from
        /// the top, and a 330-wide completion block holding a multiline label and a large value,
        /// whose placeholder text OnPush replaces.
        /// </summary>
        private void CreateHeader()
        {
            _headerContainer = new ContainerControl();
            _headerContainer.AnchorBounds = new Rectangle(

                0,
                0,
                _window.content.AnchorBounds.Width,
                _headerHeight
            );

            _window.content.AddChild(_headerContainer);

            // Background
            RectangleSprite tintBlack = new RectangleSprite(
                
                new Rectangle(
                    0,
                    0,
                    _window.content.AnchorBounds.Width,
                    _headerHeight
                ),

                Ixtarex.Engine.Color32.Black,
                Ixtarex.Engine.Color32.Black
            );

            tintBlack.Alpha = 0.7f;

            _headerContainer.AddChild(tintBlack);

            RectangleSprite tintOrange = new RectangleSprite(
                
                new Rectangle(
                    0,
                    5,
                    _window.content.AnchorBounds.Width,
                    72
                ),

                new Ixtarex.Engine.Color32(52, 77, 108, 255),
                new Ixtarex.Engine.Color32(52, 77, 108, 255)
            );

            tintOrange.Alpha = 0.7f;

            _headerContainer.AddChild(tintOrange);

            // World progression

            _pcentCompletionContainer = new ContainerControl();
            _pcentCompletionContainer.AnchorBounds = new Rectangle(0, 0, 330, _headerHeight);
            // Block ends 550 left of the header's right edge: with 1800 wide, X = 1800 - 330 - 550
            // = 920.
            _pcentCompletionContainer.X = _headerContainer.AnchorBounds.Width - _pcentCompletionContainer.AnchorBounds.Width - 550;
            _headerContainer.AddChild(_pcentCompletionContainer);

            _pcentCompletionLabel = new TextBase();
            _pcentCompletionLabel.Name = "_pcentCompletionLabel";
            _pcentCompletionLabel.FontSize = 30;
            _pcentCompletionLabel.Width = 180;
            // Leading is reduced by 13 so the two label lines sit closer together.
            _pcentCompletionLabel.Leading -= 13;
            _pcentCompletionLabel.Height = _headerContainer.AnchorBounds.Height;
            _pcentCompletionLabel.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _pcentCompletionLabel.FontName = "rajdhani_semibold";
            _pcentCompletionLabel.TextColor = 0xd9e8f2;
            _pcentCompletionLabel.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
            _pcentCompletionLabel.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            _pcentCompletionLabel.MouseEnabled = false;
            _pcentCompletionLabel.Text = "menu.CAREER_PROGRESS".LocString();
            _pcentCompletionLabel.Multiline = true;
            _pcentCompletionLabel.Y = -7;
            _pcentCompletionContainer.AddChild(_pcentCompletionLabel);

            _pcentCompletionValue = new TextBase();
            _pcentCompletionValue.Name = "_pcentCompletionValue";
            _pcentCompletionValue.FontSize = 60;
            _pcentCompletionValue.Width = _pcentCompletionContainer.AnchorBounds.Width - 10;
            _pcentCompletionValue.Height = _headerContainer.AnchorBounds.Height;
            _pcentCompletionValue.FontName = "rajdhani_semibold";
            _pcentCompletionValue.TextColor = 0xd9e8f2;
            _pcentCompletionValue.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.RIGHT;
            _pcentCompletionValue.VAlign = Ixtarex.Engine.UI.Flash.Text.TextFormatVAlign.MIDDLE;
            _pcentCompletionValue.MouseEnabled = false;
            _pcentCompletionValue.Text = "99%";
            _pcentCompletionContainer.AddChild(_pcentCompletionValue);
        }

        /// <summary>
        /// Shared by the window's close button and the blocker.
        /// </summary>
        private void OnClose(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        /// <summary>
        /// Creates the paged, snapping, swipeable list of chapter maps below the header. Inner
        /// bounds match the content width; outer bounds reach 100 past each side. A mask the size
        /// of the content clips the pages.
        /// </summary>
        private void CreateRaceContainer()
        {
            HorizontalLayout layoutCenter = new HorizontalLayout()
            {
                HAnchor = Ixtarex.Engine.UI.Layout.HorizontalAnchor.RIGHT,
                VAnchor = Ixtarex.Engine.UI.Layout.VerticalAnchor.TOP
            };

            Rectangle centerListBoundaries = new Rectangle(
                0,
                0,
                _window.content.AnchorBounds.Width,
                _window.content.AnchorBounds.Height - _headerHeight - _raceContainerMargin
                );

            Rectangle centerListOuterBoundaries = new Rectangle(
                -100,
                0,
                _window.content.AnchorBounds.Width + 200,
                _window.content.AnchorBounds.Height - _headerHeight - _raceContainerMargin
                );

            RectangleSprite mask = new RectangleSprite(
               new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height),
               Color32.Black,
               Color32.Black
           );
            mask.MouseEnabled = mask.MouseChildren = false;

            // These static members apply to every CareerRaceMapView and are set before the list is
            // built from that type: page size, and callbacks for selecting a race or a lock
            // button.
            CareerRaceMapView.width = centerListBoundaries.Width - 10;
            CareerRaceMapView.height = centerListBoundaries.Height;
            CareerRaceMapView.OnRaceSelected = UpdateRightPanel;
            CareerRaceMapView.OnLockButtonSelected = UpdateRightPanelForChapter;
            _racesMapList = new ScrollingList(typeof(CareerRaceMapView))
            {
                Layout = layoutCenter,
                AllowSwipe = true,
                Snap = true,
                InnerBounds = centerListBoundaries,
                OuterBounds = centerListOuterBoundaries,
                Mask = mask
            };

            _racesMapList.Y = _headerHeight;

            _racesMapList.AddChild(mask);
            _window.content.AddChild(_racesMapList);

            // ValueChange is not hooked here; OnDragBegin adds it for a drag and OnMoveEnd removes
            // it again.
            _racesMapList.ItemData += OnRaceData;
            _racesMapList.MoveBegin += OnMoveBegin;
            _racesMapList.DragBegin += OnDragBegin;
            _racesMapList.DragEnd += OnDragEnd;
        }

        public override void ResetTutorialHighlight()
        {
            // Clears the stored id so later page changes stop re-applying a highlight.
            _tutoHilightName = string.Empty;
        }

        /// <summary>
        /// Stores the id and highlights the matching race button on the current page, if one
        /// exists; page changes re-apply it through OnValueChange.
        /// </summary>
        public override void SetTutorialHighlight(int index, string name)
        {
            _tutoHilightName = name;
            var listItem = _racesMapList.GetItemByDataIndex(_racesMapList.Value) as CareerRaceMapView;
            var item = listItem.RaceButtonList.FirstOrDefault(rb => rb.Data.Id == _tutoHilightName);
            if (item != null)
            {
                Interactions.Highlight(item as Ixtarex.Engine.UI.Flash.Display.DisplayObject, true, HighlightPriority.prio_tutorial);
            }
        }

        /// <summary>
        /// With -1 the tab for the list's current page is selected; any other index must lie within
        /// _tabList.
        /// </summary>
        private void ToggleTabs(int index = -1)
        {
            UnSelectAll();
            index = (index == -1) ? _racesMapList.Value : index;
            RaceEntryPointTab tab = _tabList[index];
            _selectedTab = index;
            tab.Selected = true;
        }

        /// <summary>
        /// Any list movement slides the panel out, removes the tutorial highlight from the page
        /// being left, and clears the registered race buttons until OnValueChange registers the new
        /// page.
        /// </summary>
        private void OnMoveBegin(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
        {
            HidePanel();

            //Remove tuto highlight for the cached item (to avoid cacheing the item when scrolling with an earlier value)
            if (_tutoHilightName != string.Empty)
            {
                var listItem = _racesMapList.GetItemByDataIndex(_racesMapList.Value) as CareerRaceMapView;
                var item = listItem.RaceButtonList.FirstOrDefault(rb => rb.Data.Id == _tutoHilightName);
                if (item != null)
                {
                    Interactions.Highlight(item as Ixtarex.Engine.UI.Flash.Display.DisplayObject, false, HighlightPriority.prio_tutorial);
                }
            }
            Interactions.ClearRegisteredControl(MenusTypes.RaceCareerRaceButtonMenu, null);
        }

        /// <summary>
        /// Runs from the list during drags and with null arguments from OnMoveEnd and OnTapMoveEnd.
        /// It loads the chapter at _selectedTab, takes the current race from the page at the list's
        /// Value, refreshes the panel, registers that page's race buttons, re-applies the tutorial
        /// highlight and selects the tab for Value. Both callers set _selectedTab to the target
        /// page first.
        /// </summary>
        private void OnValueChange(object sender, Ixtarex.Engine.UI.Controls.ValueChangeEventArgs e)
        {
            _currentChapter = _raceChapters[_selectedTab];
            _races = _currentChapter.RaceList.ToList();

            // Each page keeps the race picked on it, so returning to a page restores its
            // selection.
            _currentRace = (_racesMapList.GetItemByDataIndex(_racesMapList.Value) as CareerRaceMapView).CurrentRace;

            UpdateRightPanel();

            Interactions.RegisterControl(MenusTypes.RaceCareerRaceButtonMenu, (_racesMapList.GetItemByDataIndex(_racesMapList.Value) as CareerRaceMapView).RaceButtonList, null);

            //Highlight the right race for the tutorial
            if (_tutoHilightName != string.Empty)
            {
                var listItem = _racesMapList.GetItemByDataIndex(_racesMapList.Value) as CareerRaceMapView;
                var item = listItem.RaceButtonList.FirstOrDefault(rb => rb.Data.Id == _tutoHilightName);
                if (item != null)
                {
                    Interactions.Highlight(item as Ixtarex.Engine.UI.Flash.Display.DisplayObject, true, HighlightPriority.prio_tutorial);
                }
            }

            ToggleTabs(_racesMapList.Value);
        }

        /// <summary>
        /// Fills a list page with the chapter at e.ItemIndex: the same track image for every
        /// chapter, its races, the progression and its blueprints grouped by race.
        /// </summary>
        private void OnRaceData(object sender, Ixtarex.Engine.UI.Controls.ListViewItemEventArgs e)
        {
            CareerRaceMapView itemMenu = e.DisplayItem as CareerRaceMapView;
            itemMenu.SetContent("Menus/assets/png/" + Assets.racing.track_01, _raceChapters[e.ItemIndex], _raceChapters[e.ItemIndex].RaceList.ToList(), _racingProgression, _racingProgression.GetAllBlueprintForChapterByRace(_raceChapters[e.ItemIndex]));
        }

        protected override void OnPush(object sender, Ixtarex.Engine.UI.Controls.MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Completion is Series trophies earned over potential, rounded to a whole percent: 37
            // of 120 gives 30.83, shown as 31%.
            float a = _racingProgression.GetNbTrophiesForType(ChapterType.Series);
            float b = _racingProgression.GetNbPotentialTrophiesForType(ChapterType.Series);

            double ans = Math.Round((a / b) * 100);

            _pcentCompletionValue.Text = ans.ToString() + "%";

            _trophyBtn.TrophyAmount = _racingProgression.GetNbTrophies();

            // Sets one page per chapter and refreshes the panel with the chapter chosen in
            // CreateTabBar.
            PopulateRaceContainer();

            // Arguments are read after PopulateRaceContainer. That first panel refresh uses the
            // chapter chosen in CreateTabBar; a requested chapter sets the race and panel again.
            _params = e.Param as RaceCareerMenuArgs;

            // A requested chapter replaces the default: its last unlocked race is selected and the
            // panel refreshed. _selectedTab becomes its position in its own campaign's chapter
            // list, which must be the list shown here for the tab to match.
            if (_params != null && _params.RaceChapter != null)
            {
                _currentChapter = _params.RaceChapter;
                _races = _currentChapter.RaceList.ToList();
                _currentRace = _races[_racingProgression.GetLastRaceIndexUnlocked(_currentChapter.Id)];
                UpdateRightPanel();
                _selectedTab = _params.RaceChapter.campaign.ChaptersList.IndexOf(_params.RaceChapter);
            }

            // Failures over the progression limit show a dialog on the IAP layer pointing to the
            // practice track; OnCurrentPopupClose handles the answer.
            bool condition = _racingProgression.IsContinuousFailureOverLimit();

            //Check panic quit
            if (condition)
            {
                PopupData data = new PopupData(typeof(DialogPopup), null);

                data.title = "tutorial.HENRY".LocString();
                data.HasTemplate = true;
                data.desc = "tutorial.COME_TO_PRACTICE_TRACK".LocString();
                data.char3d = "3d/Animations/ui_actors/Henry/ui_character_henry.tx";
                data.layer = this.Root.LayerIAP;
                data.hasFollowup = false;
                data.playInAnimation = true;
                data.AnimationTime = 50;
                data.CloseOnTouchBegin = false;
                data.HasButton = true;

                this.Root.PopupManager.CurrentPopupClose += OnCurrentPopupClose;
                this.Root.PopupManager.ShowPopup(data);
            }
            
            // Tab and list page now follow _selectedTab, whether it came from CreateTabBar or from
            // the arguments.
            ToggleTabs(_selectedTab);
            _racesMapList.SetInitValue(_selectedTab);
            CareerRaceMapView listItem = _racesMapList.GetItemByDataIndex(_selectedTab) as CareerRaceMapView;

            //Register to interaction Manager.
            Interactions.RegisterControl(MenusTypes.RaceCareerStartRaceButton, _rightDetailsPanel.StartRaceBtn);
            Interactions.StateChanged(MenusTypes.RaceCareerMenu, MenuInteractions.MenuStates.Shown);
            // Rewards open last, once tabs, page and panel are in place.
            ClaimRewards();
        }

        /// <summary>
        /// Reacts only when a DialogPopup closes, and unsubscribes then. If it closed through its
        /// button, the selection jumps to the campaign's first chapter and first race, tab, page,
        /// panel and first page's selected button are synced, and the start button is highlighted.
        /// </summary>
        private void OnCurrentPopupClose(PopupEventArgs e)
        {
            if (e.type == typeof(DialogPopup))
            {
                this.Root.PopupManager.CurrentPopupClose -= OnCurrentPopupClose;
                if ((e.data as DialogClosingArgs).wasButton)
                {
                    //Send pacement back to first race.
                    _currentChapter = _currentChapter.campaign.ChaptersList[0];
                    // Always 0 here, because the chapter was just taken from index 0 of the same
                    // list.
                    _selectedTab = _currentChapter.campaign.ChaptersList.IndexOf(_currentChapter);
                    _currentRace = _currentChapter.RaceList[0];

                    //Refresh right panel to new position
                    ToggleTabs(_selectedTab);
                    _racesMapList.SetInitValue(_selectedTab);
                    _rightDetailsPanel.SetContent(_currentChapter, _currentRace, _racingProgression);
                    (_racesMapList.GetItemByDataIndex(0) as CareerRaceMapView).CurrentRace = _currentRace;                    
                    (_racesMapList.GetItemByDataIndex(0) as CareerRaceMapView).SelectButton();
                    
                    Interactions.Highlight(MenusTypes.RaceCareerStartRaceButton, true, HighlightPriority.prio_redirect, "");
                }
            }
        }

        /// <summary>
        /// Captures the current race index and chapter in the argument type OnPush reads, so
        /// pushing with it selects that chapter again.
        /// </summary>
        public RaceCareerMenuArgs GetParams()
        {
            RaceCareerMenuArgs param = new RaceCareerMenuArgs();
            param.RaceIndex = _currentRace.Index;
            param.RaceChapter = _currentChapter;
            return param;
        }

        /// <summary>
        /// Removes the start handler, closes the car view if it is open, takes it off the pop-up
        /// layer and clears the interaction registration and menu state.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);

            _rightDetailsPanel.StartRaceBtn.TouchBegin -= OnStartBtnTouchBegin;
            
            if (_carDetails != null && _carDetails.Visible)
            {
                CloseDetails();
            }

            Root.LayerPopUps.RemoveChild(_carDetails);

            //Clear interactions.
            Interactions.ClearRegisteredControl(MenusTypes.RaceCareerStartRaceButton);
            Interactions.StateChanged(MenusTypes.RaceCareerMenu, MenuInteractions.MenuStates.Hidden);
            
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            // On regaining focus, the panel and the trophy notification are refreshed from current
            // progression.
            base.OnFocusIn(sender, e);
            UpdateRightPanel();
            UpdateRewardsNotification();
        }

        /// <summary>
        /// Counts milestones in the Available state and shows that count, zero included, on the
        /// trophy button.
        /// </summary>
        void UpdateRewardsNotification()
        {
            List<RacingProgression.MilestoneData> milestones = _racingProgression.GetMilestones();
            int nbClaimable = 0;
            foreach (RacingProgression.MilestoneData milestone in milestones)
            {
                if (milestone.State == RacingProgression.MilestoneData.MilestoneState.Available)
                {
                    nbClaimable++;
                }
            }
            _trophyBtn.SetNotification(nbClaimable);
        }

        private void PopulateRaceContainer()
        {
            // One list page per chapter.
            _racesMapList.ItemCount = _raceChapters.Count;

            UpdateRightPanel();
        }

        /// <summary>
        /// Stops any stored tween, then fades the panel to 0 alpha and moves it _rightPanelWidth
        /// right of its resting X.
        /// </summary>
        private void HidePanel()
        {
            if (_rightDetailsPanelTween != null)
            {
                _rightDetailsPanelTween.Stop();
            }

            _rightDetailsPanelTween = Tween.To(_rightDetailsPanel, 370f,
                                new TweenProperties(new
                                {
                                    Alpha = 0,
                                    X = _rightPanelX + _rightPanelWidth
                                },
                                200f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
        }

        /// <summary>
        /// Reverse of HidePanel: back to full alpha at _rightPanelX.
        /// </summary>
        private void ShowPanel()
        {
            if (_rightDetailsPanelTween != null)
            {
                _rightDetailsPanelTween.Stop();
            }

            Tween.To(_rightDetailsPanel, 370f,
                                new TweenProperties(new
                                {
                                    Alpha = 1f,
                                    X = _rightPanelX
                                },
                                0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseOut));
        }

        /// <summary>
        /// Also serves as the map views' race-selected callback. It drops the start button
        /// highlight. When the current chapter's first race needs more trophies than owned, the
        /// panel shows the chapter's requirements; otherwise a passed race replaces _currentRace
        /// and that race is shown.
        /// </summary>
        private void UpdateRightPanel(Race currentRace = null, RaceChapter raceChapter = null)
        {
            Interactions.Highlight(MenusTypes.RaceCareerStartRaceButton, false, HighlightPriority.prio_redirect, "");
            //Condition locked
            if (_currentChapter.RaceList[0].TrophyRequired > _racingProgression.GetNbTrophies())
            {
                _rightDetailsPanel.SetContentForChapter(_currentChapter, _racingProgression);
            }
            else
            {
                if (currentRace != null)
                    _currentRace = currentRace;
                _rightDetailsPanel.SetContent(_currentChapter, _currentRace, _racingProgression);
            }
        }

        /// <summary>
        /// Lock button callback: the panel starts nearly transparent and 500 to the right, is
        /// filled with the chapter's requirements, then tweens back to its resting place.
        /// </summary>
        private void UpdateRightPanelForChapter()
        {
            _rightDetailsPanel.Alpha = 0.001f;
            _rightDetailsPanel.X += _rightPanelWidth;
            _rightDetailsPanel.SetContentForChapter(_currentChapter, _racingProgression);
            
            Tween.To(_rightDetailsPanel, 550f,
                                new TweenProperties(new
                                {
                                    Alpha = 1,
                                    X = _rightPanelX
                                },
                                0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseInOut));
        }

        /// <summary>
        /// Same slide-in as UpdateRightPanelForChapter, but fills the panel with the current race.
        /// </summary>
        private void RefreshRightPanel()
        {
            _rightDetailsPanel.Alpha = 0.001f;
            _rightDetailsPanel.X += _rightPanelWidth;
            _rightDetailsPanel.SetContent(_currentChapter, _currentRace, _racingProgression);
            
            Tween.To(_rightDetailsPanel, 550f,
                                new TweenProperties(new
                                {
                                    Alpha = 1,
                                    X = _rightPanelX
                                },
                                0f, Ixtarex.Engine.UI.Animation.Easing.Quartic.EaseInOut));
        }

        /// <summary>
        /// Detaches every tab handler so no other tap starts a second scroll, selects the tapped
        /// tab, stops list motion, hides the panel and scrolls to the tab's page; OnTapMoveEnd
        /// finishes the work.
        /// </summary>
        private void OnTapTab(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            RemoveTabsActions();
            RaceEntryPointTab tab = touchEvent.CurrentTarget as RaceEntryPointTab;

            UnSelectAll();
            _selectedTab = tab.Index;
            tab.Selected = true;

            _racesMapList.StopMoving();
            HidePanel();

            _racesMapList.MoveEnd += OnTapMoveEnd;
            _racesMapList.ScrollTo(_selectedTab, 750f);
        }

        /// <summary>
        /// Runs once per tapped scroll: syncs chapter, race and page state, shows the panel and
        /// re-attaches the tab handlers.
        /// </summary>
        private void OnTapMoveEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
        {
            _racesMapList.MoveEnd -= OnTapMoveEnd;
            OnValueChange(null, null);
            UpdateRightPanel();
            ShowPanel();
            AddTabsActions();
        }


        private void UnSelectAll()
        {
            for (int i = 0; i < _tabList.Count; i++)
            {
                _tabList[i].Selected = false;
            }
        }

        /// <summary>
        /// Detaches every handler this menu may have added, including the temporary list and tab
        /// handlers, so none outlive it.
        /// </summary>
        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            Interactions.Close[MenusTypes.RaceCareerMenu] -= OnCloseMenu;

            _window.closeButton.TouchTap -= OnClose;
            _trophyBtn.TouchTap -= OnTrophiesClicked;
            _blocker.TouchTap -= OnClose;
            _racesMapList.ItemData -= OnRaceData;
            _racesMapList.ValueChange -= OnValueChange;
            _racesMapList.MoveEnd -= OnMoveEnd;
            _racesMapList.MoveBegin -= OnMoveBegin;
            _racesMapList.DragBegin -= OnDragBegin;
            _racesMapList.DragEnd -= OnDragEnd;
            _racesMapList.MoveEnd -= OnTapMoveEnd;
            
            if (_carDetails != null)
            {
                _carDetails.closeButton.TouchTap -= CloseAll;
            }

            RemoveTabsActions();
        }

        private void RemoveTabsActions()
        {
            foreach (var t in _tabList)
            {
                t.TouchTap -= OnTapTab;
            }
        }

        private void AddTabsActions()
        {
            foreach (var t in _tabList)
            {
                t.TouchTap += OnTapTab;
            }
        }

        /// <summary>
        /// The list may keep moving after the finger lifts; OnMoveEnd runs once the motion stops.
        /// </summary>
        private void OnDragEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
        {
            _racesMapList.MoveEnd += OnMoveEnd;
        }

        /// <summary>
        /// Removes both drag-time handlers, then selects the tab for the page the list settled on,
        /// syncs chapter and race and shows the panel again.
        /// </summary>
        private void OnMoveEnd(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
        {
            _racesMapList.MoveEnd -= OnMoveEnd;
            _racesMapList.ValueChange -= OnValueChange;
            ToggleTabs(_racesMapList.Value);
            OnValueChange(null, null);
            UpdateRightPanel();
            ShowPanel();
        }

        private void OnDragBegin(object sender, Ixtarex.Engine.UI.Input.MoveEventArgs e)
        {
            // While dragging, page changes update chapter and race immediately through
            // OnValueChange.
            _racesMapList.ValueChange += OnValueChange;
        }

        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            // Lets the interaction system close this menu through OnCloseMenu;
            // UnregisterBaseListeners removes it.
            Interactions.Close[MenusTypes.RaceCareerMenu] += OnCloseMenu;
        }

        private void OnCloseMenu(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs e)
        {
            Root.MenuStack.Pop();
        }
    }
}
