/*
 * Shows the races of the first chapter of a trials campaign for one car and starts the chosen
 * race. Init builds the widget tree once: a left car panel with stars, blueprint progress, power
 * rating, stats and upgrade and customization buttons; a center panel with a 5×4 grid of race
 * tiles over the chapter image and a trophy bar; and a right race-details panel. OnPush fills
 * these widgets from the TrialsRaceSelectionMenuArg, and OnCarRefreshed refreshes them when the
 * player's progression reports a change to the same car. Starting a race runs OnStartRace, then an
 * optional power-rating warning popup, then PlayAnimOrStartRace, launchRacing and
 * RaceCostValidate. MouseChildren is switched off for that whole sequence and switched back on
 * only when the player cancels or the purchase fails. The car details view lives on the popup
 * layer; while it is shown, the freemium bar, menu and background layers are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Game;
using Game.Components.Gameplay.Buildings.Generic;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Extensions;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using UserInterface.Assets;
using UserInterface.Bridges;
using static UserInterface.Bridges.MenuInteractions;
using UserInterface.Bridges.PlayerProfile;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Menus.CarCenter;
using UserInterface.Menus.CarCenter.CarUpgrade;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing.TrialsMenu.Component;
using UserInterface.Popups;
using UserInterface.Popups.PRWarning;
using UserInterface.Utilities;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using Game.Utils.TokenTables;
using Newtonsoft.Json;

namespace UserInterface.Menus.Racing.TrialsMenu
{
    /// <summary>
    /// A menu whose widgets are all created in Init before the first OnPush. It keeps menus below
    /// it visible.
    /// </summary>
    public class TrialsRaceSelection : MenuBase
    {
        /// <summary>
        /// A black rectangle covering the whole viewport at an alpha of 0.000001. It is added
        /// before every other child, so it sits underneath them.
        /// </summary>
        private RectangleSprite _blocker;
        private TopBarWindow _window;
        private ContainerControl _leftPanel;
        private BitmapBase _carImage;
        private FancyButton _upgradeButton;
        private FancyButton _customizationButton;
        private CarUpgradeStatsPanel _carUpgradeStatsPanel;
        private TextBase _prValue;
        private ContainerControl _blueprintQuantityContainer;
        private SkewedLabeledProgressBar _bluePrintProgression;
        private RaceClassDisplay _raceClass;
        
        private ContainerControl _centerPanel;
        /// <summary>
        /// The chapter image drawn at full color. It is masked by the black rectangle that matches
        /// the race grid, so it shows only inside the grid area.
        /// </summary>
        private BitmapBase _imageBg;
        /// <summary>
        /// A second copy of the chapter image, tinted and desaturated in OnPush. Its mask is
        /// _maskContainer, whose 20 cells line up with the race tiles.
        /// </summary>
        private BitmapBase _imageBgDark;
        private LabeledProgressBar _chapterProgressBar;
        /// <summary>
        /// Holds one TrialsRaceEntryView per race. The tiles are arranged in 5 columns and 4 rows
        /// by a GridLayout.
        /// </summary>
        private ContainerControl _raceContainer;
        /// <summary>
        /// Holds 20 black rectangles laid out on the same grid as _raceContainer, so child i sits
        /// under race tile i. CreateRaces sets a child's Alpha to 1, and sets it to 0 when race i
        /// is completed.
        /// </summary>
        private ContainerControl _maskContainer;
        /// <summary>
        /// Indexed the same way as _currentChapter.RaceList and the children of _maskContainer.
        /// RefreshRaces relies on this to update tiles in place.
        /// </summary>
        private List<TrialsRaceEntryView> _raceItemList;
        
        private ContainerControl _rightPanel;
        private RaceDetailsPanel _rightDetailsPanel;
        private RaceChapter _currentChapter;
        /// <summary>
        /// The race whose tile is currently selected. SelectItem sets it, and the details panel
        /// shows it.
        /// </summary>
        private Race _currentRace;
        /// <summary>
        /// Copied from _currentRace when the start sequence begins. OnStartRaceDelayed and
        /// RaceCostValidate read this copy rather than the live selection.
        /// </summary>
        private Race _currentRaceToStart;

        private ContainerControl _starContainer;
        /// <summary>
        /// Seven star bitmaps, created in CreateStarContainer. UpdateStars recolors them or hides
        /// them according to the car's rank.
        /// </summary>
        private List<BitmapBase> _starList;
        /// <summary>
        /// OnCarRefreshed replaces this value whenever the progression reports a change to the same
        /// car Id.
        /// </summary>
        private PlayerProgressionComponent.ICarInfo _carInfo;

        private TrialsRaceSelectionMenuArg _params;

        /// <summary>
        /// The handle of the delayed call that PlayAnimOrStartRace uses between the key animation
        /// and the race launch.
        /// </summary>
        private Tween _startRaceDelay;

        private CarProjectDetailsView _carDetails = null;
        public CarProjectDetailsView CarDetails => _carDetails;
        /// <summary>
        /// Set by ShowCarDetails and read once by OnCarDetailReady. It decides whether the details
        /// view opens on the upgrade page or the customization page.
        /// </summary>
        private bool _isUpgrade;

        private ContainerControl _rewardBox;
        private ToolTipHitZone _rewardBoxTooltip;
        private TextBase _rewardQuantity;
        private BitmapBase _rewardIco;
        
        private List<Race> _raceList;
        private RacingProgression _racingProgression;
        
        private RaceInfoPanel _raceInfoPanel;
        
        /// <summary>
        /// Used as 20 px of spacing in several places besides the bottom gap, for example to shrink
        /// the reward icon and to place the trophy label.
        /// </summary>
        private const float _bottomOffset = 20;
        private const float _leftPanelWidth = 520;
        private const float _rightPanelWidth = 540;
        /// <summary>
        /// Serves as the car image X position, the height of the power-rating strip and the offset
        /// that places the stats panel.
        /// </summary>
        private const float _carMargin = 60;
        
        public TrialsRaceSelection()
        {
            IsKeepingBelowVisible = true;
        }

        /// <summary>
        /// The back key closes the car details view first when it is open. Otherwise it pops this
        /// menu.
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

        public TrialsRaceSelectionMenuArg GetParams()
        {
            return _params;
        }
        
        /// <summary>
        /// Builds the screen for the car and campaign given in e.Param. The order matters: _carInfo
        /// must be set before UpdateStars and RefreshCarInfo, and _params must be set before
        /// CreateRaces.
        /// </summary>
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _racingProgression = GameExt.GetRacingProgression(Stage.World);
            // e.Param must be a TrialsRaceSelectionMenuArg. The result of the "as" cast is
            // dereferenced directly, so any other type throws here.
            _carInfo = (e.Param as TrialsRaceSelectionMenuArg).CarInfo;
            _params = e.Param as TrialsRaceSelectionMenuArg;
            UpdateStars();

            _carImage.Img = "";
            _carImage.Img = _carInfo.Data.ImagePreviewPath;
            // Repeats the placement from CreateLeftPanel for the new image: width 400, with ScaleY
            // copied from ScaleX so the aspect ratio is kept.
            _carImage.Width = 400;
            _carImage.ScaleY = _carImage.ScaleX;
            _carImage.X = _carMargin;
            _carImage.Y = 100;
            RefreshCarInfo();
            _raceClass.SetClass(_carInfo.Data.CarClass.ClassLetter);
            // Only chapter 0 of the campaign is ever used on this screen. Both background images
            // are sized to the race grid's height, and ScaleX copies ScaleY so their aspect ratio
            // is kept.
            _imageBg.Img = _params.RaceCampaign.ChaptersList[0].ChapterImagePath;
            _imageBg.Height = _raceContainer.AnchorBounds.Height;
            _imageBg.ScaleX = _imageBg.ScaleY;
            _imageBgDark.Img = _params.RaceCampaign.ChaptersList[0].ChapterImagePath;
            _imageBgDark.Height = _raceContainer.AnchorBounds.Height;
            _imageBgDark.ScaleX = _imageBgDark.ScaleY;
            Colorize.Tint(_imageBgDark, 0x00000000, 20);
            Colorize.Desaturate(_imageBgDark);
            // The trophy bar's maximum is the number of trophies the chapter can give, and its
            // current value is the number already earned.
            var maxTrophy = GameExt.GetRacingProgression(GameDll.World).GetNbPotentialTrophiesForChapter(_params.RaceCampaign.ChaptersList[0]);
            var currTrophy = GameExt.GetRacingProgression(GameDll.World).GetNbTrophiesForChapter(_params.RaceCampaign.ChaptersList[0]);
            _chapterProgressBar.MaxValue = maxTrophy;
            _chapterProgressBar.CurrentValue = currTrophy;

            // A RaceIndex of -1 lets CreateRaces pick the first open race. Any other value is used
            // directly as an index into the tile list.
            CreateRaces(_params.RaceIndex);

            // The reward box is filled only when the chapter has a completion reward. Only the
            // first reward returned by GetRewards is shown, so that list must not be empty.
            if(_params.RaceCampaign.ChaptersList[0].CompletitionRewardVal != null)
            {
                var content = _params.RaceCampaign.ChaptersList[0].CompletitionRewardVal.GetRewards(true);
                _rewardBoxTooltip.TooltipData = new TokenToolTipData(content[0].Token);
                _rewardBoxTooltip.TooltipData.ShowDesc = true;
                _rewardQuantity.Text = content[0].Amount.ToString();
                _rewardIco.Img = content[0].Token.ProductionWheelIcon;
            }
            
            // Fits the icon to the box height minus 20 and centers it vertically. With a box
            // height of 75, the icon is 55 high and Y = 37.5 − 27.5 = 10.
            _rewardIco.Height = _rewardBox.AnchorBounds.Height - _bottomOffset;
            _rewardIco.ScaleX = _rewardIco.ScaleY;
            _rewardIco.Y = _rewardBox.AnchorBounds.Height * 0.5f - _rewardIco.Height * 0.5f;
            _rewardIco.X = 10;

            // Looks up the car's brand by id. When the brand is found, the title argument becomes
            // the brand's caps name followed by the upper-cased short name; otherwise only the
            // short name is used.
            var carMake = CarMakes.Table.Where(cm => cm.Id == _carInfo.Data.BrandID.Data.Id).FirstOrDefault();
            if (carMake != null)
            {
                _window.SetTitle("menu.RACE_SELECTION_WINDOW_NAME".LocString((carMake.NameCaps.LocString() + " " + _carInfo.Data.ShortName.LocString().ToLocalUpper())));
            }
            else
            {
                _window.SetTitle("menu.RACE_SELECTION_WINDOW_NAME".LocString(_carInfo.Data.ShortName.LocString().ToLocalUpper()));
            }
            
            // Reports the Shown state to Interactions. OnPop reports Hidden.
            Interactions.StateChanged(MenusTypes.TrialsRaceSelection, MenuStates.Shown);
        }

        /// <summary>
        /// Refreshes the left panel from _carInfo. The power rating is rounded to an int and
        /// localized before " PR" is appended.
        /// </summary>
        private void RefreshCarInfo()
        {
            _carUpgradeStatsPanel.SetContent(_carInfo.Stats);
            _prValue.Text = ((int)GameMath.Round(_carInfo.Stats.ToPowerRating())).LocNumber() + " " + "menu.PR".LocString();
            
            // Only the first entry of the next-rank cost table drives the blueprint bar. When the
            // table is empty, the bar is hidden.
            var costing = _carInfo.NextRankCostTable;

            if (costing.Count > 0)
            {
                var cost = costing[0];
                var blueprintCount = GameDll.World.GetInventoryProfile().GetToken(cost.Token.ID);
                _bluePrintProgression.MaxValue = cost.Amount;
                _bluePrintProgression.CurrentValue = blueprintCount;
                // The notification dot shows when the owned tokens reach the required amount. For
                // example, 25 owned against a cost of 20 shows the dot, and 19 against 20 hides
                // it.
                _bluePrintProgression.SetNotificationVisibility(blueprintCount >= cost.Amount);
            }
            else
            {
                _bluePrintProgression.Visible = false;
            }
            // The customization tap handler checks this flag, so a locked car cannot open
            // customization.
            _customizationButton.interactable = _carInfo.IsUnlocked;
            
            UpdateStars();
        }
        
        /// <summary>
        /// Returns true only when the map has a building with the ID "menu_bodyshop_building" and
        /// that building is operational. A missing map gives an empty building list, which also
        /// returns false.
        /// </summary>
        protected bool IsCustomizationUnlocked()
        {
            var buildings = Stage.World.GetMap()?.GetBuildings(true) ?? Enumerable.Empty<BuildingComponent>();
            var tunning = buildings.Where(b => b.BuildingID == "menu_bodyshop_building").FirstOrDefault();
            if (tunning == null)
            {
                return false;
            }
            if (!tunning.IsOperational)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called when the menu leaves the stack. It sends the Hidden state that pairs with the
        /// Shown state sent in OnPush.
        /// </summary>
        public override void OnPop(ViewsStackActionArgs<Menu> actionArgs)
        {
            base.OnPop(actionArgs);
            Interactions.StateChanged(MenusTypes.TrialsRaceSelection, MenuStates.Hidden);
        }
        
        /// <summary>
        /// Creates one tile per race in chapter 0. Each cell is (785 − 5) / 5 = 156 wide and (660 −
        /// 5) / 4 = 163.75 high. The chapter may hold at most 20 races, because child i of
        /// _maskContainer is read for each race.
        /// </summary>
        private void CreateRaces(int preselectedRaceIndex)
        {
            _currentChapter = _params.RaceCampaign.ChaptersList[0];
            float itemRow = 4;
            float itemCol = 5;
            float gridBoxWidth = (_raceContainer.AnchorBounds.Width - 5) / itemCol;
            float gridBoxHeight = (_raceContainer.AnchorBounds.Height - 5) / itemRow;
            // lastReleasedChapterIndex becomes the first race that is not completed and not
            // rejected as NotBestCarForRace. currentChapterIndex is set on the very next
            // iteration, so it always equals that index plus 1.
            var lastReleasedChapterIndex = -1;
            var currentChapterIndex = -1;
            _raceItemList = new List<TrialsRaceEntryView>();
            for (int i = 0; i < _currentChapter.RaceList.Count; i++)
            {
                TrialsRaceEntryView item = new TrialsRaceEntryView(gridBoxWidth, gridBoxHeight);
                var maskItem = _maskContainer.GetChildAt(i);
                maskItem.Alpha = 1;
                _raceItemList.Add(item);
                item.SetIndex(i + 1);
                var validateRace = _currentChapter.RaceList[i].ValidateRequirement(_currentChapter, _racingProgression);
                item.SetContent(_currentChapter.RaceList[i], _racingProgression, _currentChapter, validateRace, _carInfo);
                
                if (lastReleasedChapterIndex == -1 && validateRace != Race.EInvalidRaceReason.NotBestCarForRace && !item.IsCompleted)
                {
                    lastReleasedChapterIndex = i;
                }
                else if (lastReleasedChapterIndex != -1 && currentChapterIndex == -1)
                {
                    currentChapterIndex = i;
                }

                if (item.IsCompleted)
                {
                    maskItem.Alpha = 0;
                }
                
                // Blanks later tiles. This applies only from lastReleasedChapterIndex + 2 onward,
                // to races that fail validation for a reason other than InsuffisantPP while still
                // having enough PP. For example, if races 0 and 1 are completed and race 2 is
                // open, then currentChapterIndex is 3, and only races 4 and above can be blanked.
                if (currentChapterIndex != i && currentChapterIndex != -1 &&
                    validateRace != Race.EInvalidRaceReason.InsuffisantPP &&
                    validateRace != Race.EInvalidRaceReason.None && item.IsEnoughPP)
                {
                    item.SetEmpty();
                }

                item.TouchTap += OnItemTap;

                _raceContainer.AddChild(item);
            }
            
            // With no preselection, the first open race is selected, or race 0 when every race is
            // completed or rejected. Unlike OnItemTap, this path does not check IsCompleted.
            if (preselectedRaceIndex == -1)
            {
                if(lastReleasedChapterIndex == -1)
                {
                    SelectItem(_raceItemList[0]);
                }
                else
                {
                    SelectItem(_raceItemList[lastReleasedChapterIndex]);   
                }
            }
            else
            {
                SelectItem(_raceItemList[preselectedRaceIndex]);   
            }
            // Setting Container attaches the layout. It places the tiles in cells of 1/4 of the
            // height and 1/5 of the width, centered in _raceContainer.
            GridLayout gridLayout = new GridLayout();
            gridLayout.CellHeight = 1.0f / itemRow;
            gridLayout.CellWidth = 1.0f / itemCol;
            gridLayout.HAnchor = HorizontalAnchor.Center;
            gridLayout.VAnchor = VerticalAnchor.Center;
            gridLayout.Container = _raceContainer;
        }
        
        /// <summary>
        /// Applies the same selection, mask and blanking rules as CreateRaces to the existing
        /// tiles, without recreating them or adding tap handlers again. Mask cells of completed
        /// races are set to Alpha 0; every other cell keeps its current alpha.
        /// </summary>
        private void RefreshRaces()
        {
            Race.EInvalidRaceReason validateRace;
            var lastReleasedChapterIndex = -1;
            var currentChapterIndex = -1;
            for (int i = 0; i < _currentChapter.RaceList.Count; i++)
            {
                var maskItem = _maskContainer.GetChildAt(i);
                validateRace = _currentChapter.RaceList[i].ValidateRequirement(_currentChapter, _racingProgression);
                _raceItemList[i].SetContent(_currentChapter.RaceList[i], _racingProgression, _currentChapter, validateRace, _carInfo);
                
                if (lastReleasedChapterIndex == -1 && validateRace != Race.EInvalidRaceReason.NotBestCarForRace && !_raceItemList[i].IsCompleted)
                {
                    lastReleasedChapterIndex = i;
                }
                else if (lastReleasedChapterIndex != -1 && currentChapterIndex == -1)
                {
                    currentChapterIndex = i;
                }
                
                if (_raceItemList[i].IsCompleted)
                {
                    maskItem.Alpha = 0;
                }
                
                if (currentChapterIndex != i && currentChapterIndex != -1 &&
                    validateRace != Race.EInvalidRaceReason.InsuffisantPP &&
                    validateRace != Race.EInvalidRaceReason.None && _raceItemList[i].IsEnoughPP)
                {
                    _raceItemList[i].SetEmpty();
                }
            }
        }
        
        private void UnSelectAll()
        {
            for (int i = 0; i < _raceItemList.Count; i++)
            {
                _raceItemList[i].Selected = false;
            }
        }

        /// <summary>
        /// Tapping a completed race shows a floating message and leaves the selection unchanged.
        /// Any other tap clears all selections and then selects the tapped tile.
        /// </summary>
        private void OnItemTap(object sender, TouchEventArgs touchEvent)
        {
            TrialsRaceEntryView item = sender as TrialsRaceEntryView;
            if (item.IsCompleted)
            {
                Root.FloatingText.SendFloatingText("menu.RACE_IS_COMPLETE".LocString());
            }
            else
            {
                UnSelectAll();
                SelectItem(item);
            }
        }
        
        /// <summary>
        /// Marks the tile, stores its race as _currentRace and fills the details panel. It does not
        /// clear other tiles, so callers that need a single selection call UnSelectAll first.
        /// </summary>
        void SelectItem(TrialsRaceEntryView item)
        {
            item.Selected = true;
            _currentRace = item.Data;
            _rightDetailsPanel.SetContent(_currentChapter, item.Data, _racingProgression);
        }
        
        /// <summary>
        /// Builds the widget tree once. The root container is shifted down by the HUD top bar
        /// height and made as tall as the viewport minus that height.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            
            var viewport = LocalViewport;
            _blocker = new RectangleSprite(viewport, Color32.Black, Color32.Black, 1, -1, -1);
            _blocker.Alpha = 0.000001f;
            base.AddChild(_blocker);
            
            ContainerControl container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            container.X = viewport.X;
            container.Y = viewport.Y + HUD.HUD.topBarHeight;
            container.MouseEnabled = false;
            base.AddChild(container);

            Vector2 menuSize = MenuUtils.GetMenuSize(viewport, 0, -15);

            // The window is sized by MenuUtils.GetMenuSize. Its close button returns to the HUD,
            // and its back button pops only this menu.
            _window = new TopBarWindow(menuSize.X, menuSize.Y, "menu.CAR_CENTER".LocString(), TopBarWindow.Style.LargeMenu, 0, true, false);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Left;
            _window.VAnchor = VerticalAnchor.Top;
            _window.closeButton.TouchTap += OnClose;
            _window.backButton.TouchTap += OnBackButton;
            container.AddChild(_window);
            
            // The panels are created in this order because CreateLeftPanel and CreateMiddlePanel
            // place their content from the fixed left and right panel widths.
            CreateLeftPanel();
            CreateMiddlePanel();
            CreateRightPanel();
            // The details view is added to the popup layer rather than to this menu. It therefore
            // stays visible when ShowCarDetails hides the menu layers. OnPop removes it again.
            _carDetails = new CarProjectDetailsView(viewport.Width, viewport.Height, Root.GetBridge<PlayerProfileBridge>(), Interactions);
            _carDetails.X = viewport.X;
            _carDetails.Y = viewport.Y;
            _carDetails.Visible = false;
            Root.LayerPopUps.AddChild(_carDetails);
        }

        /// <summary>
        /// Keeps the details view positioned on the viewport and sized to it after a resize.
        /// </summary>
        protected override void OnResize(object sender, EventArgs e)
        {
            base.OnResize(sender, e);
            _carDetails.X = LocalViewport.X;
            _carDetails.Y = LocalViewport.Y;
            _carDetails?.Resize(LocalViewport.Width, LocalViewport.Height);
        }

        /// <summary>
        /// OnReady is not subscribed here. ShowCarDetails subscribes to it each time the view
        /// opens, and OnCarDetailReady removes that subscription again.
        /// </summary>
        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();
            _carDetails.OnCloseDetails += CloseDetails;
            _carDetails.closeButton.TouchTap += CloseAll;
            GameExt.GetPlayerProgression(GameDll.World).OnCarInfoStateChanged += OnCarRefreshed;
        }

        /// <summary>
        /// Changes to other cars are ignored by comparing Data.Id. For the shown car, the left
        /// panel and the tiles are refreshed, and the details panel is refilled with the same
        /// chapter and selected race.
        /// </summary>
        private void OnCarRefreshed(PlayerProgressionComponent.ICarInfo carInfo)
        {
            if (carInfo.Data.Id == _carInfo.Data.Id)
            {
                _carInfo = carInfo;
                RefreshCarInfo();
                RefreshRaces();
                _rightDetailsPanel.SetContent(_currentChapter, _currentRace, _racingProgression);
            }
        }

        /// <summary>
        /// Also removes the OnReady handler, in case the details view was opened but never became
        /// ready.
        /// </summary>
        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();
            if (_carDetails != null)
            {
                _carDetails.OnCloseDetails -= CloseDetails;
                _carDetails.closeButton.TouchTap -= CloseAll;
                _carDetails.OnReady -= OnCarDetailReady;
            }
            var progression = GameExt.GetPlayerProgression(GameDll.World);
            if (progression != null)
            {
                progression.OnCarInfoStateChanged -= OnCarRefreshed;
            }
        }

        /// <summary>
        /// The details view's close button closes the view and then pops every menu above the HUD,
        /// this one included.
        /// </summary>
        private void CloseAll(object sender, TouchEventArgs touchEvent)
        {
            CloseDetails();
            MenuStack.PopAllAbove(typeof(HUD.HUD));
        }


        /// <summary>
        /// If the details view is still open, it is closed first so the hidden layers become
        /// visible again. The view is then detached from the popup layer.
        /// </summary>
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            if (_carDetails.Visible)
            {
                CloseDetails();
            }
            Root?.LayerPopUps.RemoveChild(_carDetails);
        }

        /// <summary>
        /// Fills the details view with the car and the player's level, then shows it. It waits for
        /// OnReady before choosing a page, and hides the freemium bar, menu and background layers
        /// until CloseDetails runs.
        /// </summary>
        void ShowCarDetails(bool isUpgrade = false)
        {
            _carDetails.SetContent(this._carInfo, false, GameDll.World.GetPlayerProfile().Level);
            _carDetails.Show();
            _carDetails.OnReady += OnCarDetailReady;
            _isUpgrade = isUpgrade;
            Root.LayerFreemiumBar.Visible = false;
            Root.LayerMenus.Visible = false;
            Root.LayerBackground.Visible = false;
        }

        /// <summary>
        /// A one-shot handler. It unsubscribes itself first, then opens the upgrade page or the
        /// customization page according to _isUpgrade.
        /// </summary>
        private void OnCarDetailReady()
        {
            _carDetails.OnReady -= OnCarDetailReady;
            if (_isUpgrade)
            {
                _carDetails.ShowUpgrade();
            }
            else
            {
                _carDetails.ShowCustomization();
            }
        }

        /// <summary>
        /// Empties the details view's internal stack before hiding it. It then makes the three
        /// layers visible that ShowCarDetails hid.
        /// </summary>
        private void CloseDetails()
        {
            _carDetails.EmptyStack();
            _carDetails.Hide();
            Root.LayerFreemiumBar.Visible = true;
            Root.LayerMenus.Visible = true;
            Root.LayerBackground.Visible = true;
        }

        /// <summary>
        /// The left panel is 520 wide and as tall as the window content minus 20. The race class
        /// badge sits 35 px from its right edge at Y 30.
        /// </summary>
        private void CreateLeftPanel()
        {
            _leftPanel = new ContainerControl();
            _leftPanel.AnchorBounds = new Rectangle(0, 0, _leftPanelWidth, _window.content.AnchorBounds.Height - _bottomOffset);
            _leftPanel.AnchorReference = AnchorReference.Parent;
            _leftPanel.VAnchor = VerticalAnchor.Center;
            _leftPanel.HAnchor = HorizontalAnchor.Center;
            _window.content.AddChild(_leftPanel);

            CreateStarContainer();
            
            _carImage = new BitmapBase();
            // The image set here is the initial one; OnPush replaces it with the selected car's
            // preview image.
            _carImage.Img = "Menus/assets/png/" + Assets.racing.nissan_skyline_gtr;
            _leftPanel.AddChild(_carImage);
            _carImage.Width = 400;
            _carImage.ScaleY = _carImage.ScaleX;
            _carImage.X = _carMargin;
            _carImage.Y = 100;
            
            _raceClass = new RaceClassDisplay(110, 75, 65);
            _raceClass.X = _leftPanel.AnchorBounds.Width - _raceClass.AnchorBounds.Width - 35;
            _raceClass.Y = 30;
            _leftPanel.AddChild(_raceClass);

            CreateBlueprintContainer();

            //BACKGROUNND PR
            ContainerControl prContainer = new ContainerControl();
            // The power-rating strip is 450 × 60, centered in the panel at X = 260 − 225 = 35, and
            // placed directly under the car image.
            prContainer.AnchorBounds = new Rectangle(0, 0, 450, _carMargin);
            prContainer.X = _leftPanel.AnchorBounds.Width * 0.5f - prContainer.AnchorBounds.Width * 0.5f;
            prContainer.Y = _carImage.Y + _carImage.Height;
            _leftPanel.AddChild(prContainer);
            SkewedMask skewedMaskPr = new SkewedMask(prContainer.AnchorBounds.Width - 11, prContainer.AnchorBounds.Height, 11);
            skewedMaskPr.Alpha = 0.5f;
            skewedMaskPr.Y = prContainer.AnchorBounds.Height - skewedMaskPr.Height;
            prContainer.AddChild(skewedMaskPr);
            //\BACKGROUNND PR
            _prValue = new TextBase();
            _prValue.Name = "_prValue";
            _prValue.FontName = "rajdhani_semibold";
            _prValue.Align = TextFormatAlign.Center;
            _prValue.VAlign = TextFormatVAlign.Middle;
            _prValue.FontSize = 45;
            _prValue.TextColor = 0xffffff;
            _prValue.Width = prContainer.AnchorBounds.Width;
            _prValue.Height = prContainer.AnchorBounds.Height;
            _prValue.AntiSpillType = AntiSpillType.None;
            _prValue.Filters = TextColors.BlueShadow;
            _prValue.Text = "12/30";
            prContainer.AddChild(_prValue);
            
            _carUpgradeStatsPanel = new CarUpgradeStatsPanel(CarUpgradeStatsPanel.CarStatsOrientation.Vertical, 370, 500, false);
            _carUpgradeStatsPanel.X = _leftPanel.AnchorBounds.Width * 0.5f - _carUpgradeStatsPanel.AnchorBounds.Width * 0.5f;
            // The stats panel's Y equals prContainer.Y, because the strip height and _carMargin
            // are both 60. The panel is 370 wide and horizontally centered.
            _carUpgradeStatsPanel.Y = prContainer.Y + prContainer.AnchorBounds.Height - _carMargin;
            _leftPanel.AddChild(_carUpgradeStatsPanel);

            _upgradeButton = MenuUtils.CreateCarDetailButton("menu.UPGRADE_CAPS", "./Menus/assets/png/common/upgrade_arrow.png");
            _upgradeButton.Name = "_upgradeButton";
            _upgradeButton.Visible = true;
            _upgradeButton.TouchTap += OnUpgradeButton;
            _leftPanel.AddChild(_upgradeButton);
            _upgradeButton.Y = _leftPanel.AnchorBounds.Height - _upgradeButton.AnchorBounds.Height - 32;

            _customizationButton = MenuUtils.CreateBitmapButton(130, 92,"Menus/assets/png/" + Assets.collection.btn_customization, null, null);
            _customizationButton.Name = "_customizationButton";
            _customizationButton.TouchTap += OnCustomizationButton;
            _leftPanel.AddChild(_customizationButton);
            _customizationButton.Y = _leftPanel.AnchorBounds.Height - _customizationButton.AnchorBounds.Height - 30;

            var totalWidthButton = _upgradeButton.AnchorBounds.Width + _customizationButton.AnchorBounds.Width - _bottomOffset;
            // The upgrade button lines up with the strip's left edge. The customization button
            // starts 10 px before the upgrade button ends, so the two overlap slightly.
            _upgradeButton.X = prContainer.X;
            _customizationButton.X = _upgradeButton.X + _upgradeButton.AnchorBounds.Width - 10;
        }

        /// <summary>
        /// The tap event still fires while the button is not interactable, so the flag is checked
        /// here. It mirrors the car's IsUnlocked state.
        /// </summary>
        private void OnCustomizationButton(object sender, TouchEventArgs touchEvent)
        {
            if (_customizationButton.interactable)
            {
                ShowCarDetails();
            }
        }

        /// <summary>
        /// Always opens the details view on the upgrade page. OnCurrentPopupClose also calls it
        /// when the player leaves the power-rating warning through its non-close path.
        /// </summary>
        private void OnUpgradeButton(object sender, TouchEventArgs touchEvent)
        {
            ShowCarDetails(true);
        }

        /// <summary>
        /// The center panel fills the gap between the side panels: content width − 540 − 520,
        /// placed at X 520. The order of the AddChild calls sets the drawing order, from the dim
        /// backdrop up to the grid mask rectangle.
        /// </summary>
        private void CreateMiddlePanel()
        {
            _centerPanel = new ContainerControl();
            _centerPanel.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width - _rightPanelWidth - _leftPanelWidth, _window.content.AnchorBounds.Height - _bottomOffset);
            _centerPanel.X = _leftPanelWidth;
            _window.content.AddChild(_centerPanel);
            
            RectangleSprite blackMiddleRS = new RectangleSprite(_centerPanel.AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            blackMiddleRS.Alpha = 0.2f;
            _centerPanel.AddChild(blackMiddleRS);
            
            _imageBg = new BitmapBase();
            _centerPanel.AddChild(_imageBg);
            
            _imageBgDark = new BitmapBase();
            _centerPanel.AddChild(_imageBgDark);
            
            _maskContainer = new ContainerControl();
            _maskContainer.AnchorBounds = new Rectangle(0,0, 785, 660);
            _centerPanel.AddChild(_maskContainer);
            _imageBgDark.Mask = _maskContainer;
            CreateMask();
            
            CreateTrophyContainer();
            
            _raceContainer = new ContainerControl();
            _raceContainer.AnchorBounds = new Rectangle(0,0, 785, 660);
            _centerPanel.AddChild(_raceContainer);
            // Draws a 1 px white outline around the grid with a fully transparent fill.
            _raceContainer.Graphics.BeginFill(Color32.FromARGB(0));
            _raceContainer.Graphics.LineStyle(Color32.White, 1);
            _raceContainer.Graphics.DrawRect(_raceContainer.AnchorBounds);
            _raceContainer.Graphics.EndFill();

            RectangleSprite blackRS = new RectangleSprite(_raceContainer.AnchorBounds, Color32.Black, Color32.Black, 1, -1, -1);
            _centerPanel.AddChild(blackRS);
            
            // The grid, the mask cells and both images share one position. It is centered
            // horizontally, with the bottom 50 px above the panel bottom: Y = panel height − 660 −
            // 50.
            _imageBgDark.X = _maskContainer.X = _centerPanel.AnchorBounds.Width * 0.5f - _raceContainer.AnchorBounds.Width * 0.5f;
            _imageBgDark.Y = _maskContainer.Y = _centerPanel.AnchorBounds.Height - _raceContainer.AnchorBounds.Height - 50;
            blackRS.X = _imageBg.X = _raceContainer.X = _centerPanel.AnchorBounds.Width * 0.5f - _raceContainer.AnchorBounds.Width * 0.5f;
            blackRS.Y = _imageBg.Y = _raceContainer.Y = _centerPanel.AnchorBounds.Height - _raceContainer.AnchorBounds.Height - 50;
            _imageBg.Mask = blackRS;
        }

        /// <summary>
        /// Always creates 20 cells, whatever the race count. It uses the same cell math as
        /// CreateRaces, so cell i overlaps tile i.
        /// </summary>
        private void CreateMask()
        {
            float itemRow = 4;
            float itemCol = 5;
            float gridBoxWidth = (_maskContainer.AnchorBounds.Width - 5) / itemCol;
            float gridBoxHeight = (_maskContainer.AnchorBounds.Height - 5) / itemRow;
            for (int i = 0; i < 20; i++)
            {
                RectangleSprite item = new RectangleSprite(new Rectangle(0,0 , gridBoxWidth, gridBoxHeight), Color32.Black, Color32.Black, 1f, -1, -1);
                _maskContainer.AddChild(item);
            }
            GridLayout gridLayout = new GridLayout();
            gridLayout.CellHeight = 1.0f / itemRow;
            gridLayout.CellWidth = 1.0f / itemCol;
            gridLayout.HAnchor = HorizontalAnchor.Center;
            gridLayout.VAnchor = VerticalAnchor.Center;
            gridLayout.Container = _maskContainer;
        }

        /// <summary>
        /// Builds the 115 px trophy strip at the top of the center panel. It holds a gold trophy
        /// icon 85 px high at (25, 20), a label to the icon's right and the chapter progress bar.
        /// </summary>
        private void CreateTrophyContainer()
        {
            ContainerControl trophyContainer = new ContainerControl();
            trophyContainer.AnchorBounds = new Rectangle(0, 0, _centerPanel.AnchorBounds.Width, 115);
            trophyContainer.X = _centerPanel.AnchorBounds.Width * 0.5f - trophyContainer.AnchorBounds.Width * 0.5f;
            _centerPanel.AddChild(trophyContainer);
            
            BitmapBase trophyIconBmp = new BitmapBase();
            trophyIconBmp.Img =  "Menus/assets/png/" + Assets.tle.img_trophy_gold;
            trophyIconBmp.Height = trophyContainer.AnchorBounds.Height - 30;
            trophyIconBmp.ScaleX = trophyIconBmp.ScaleY;
            trophyIconBmp.X = 25;
            trophyIconBmp.Y = _bottomOffset;
            trophyContainer.AddChild(trophyIconBmp);
            
            TextBase trophyLabel = new TextBase();
            trophyLabel.Name = "trophyLabel";
            trophyLabel.FontName = "Raleway_SemiBoldItalic";
            trophyLabel.Align = TextFormatAlign.Left;
            trophyLabel.VAlign = TextFormatVAlign.Middle;
            trophyLabel.FontSize = 30;
            trophyLabel.TextColor = 0xffffff;
            trophyLabel.Width = trophyContainer.AnchorBounds.Width;
            trophyLabel.Height = 40;
            trophyLabel.AntiSpillType = AntiSpillType.None;
            trophyLabel.Text = "menu.TROPHY_PROGRESS".LocString();
            trophyLabel.X = trophyIconBmp.X + trophyIconBmp.Width + _bottomOffset;
            trophyLabel.Y = trophyIconBmp.Y;
            trophyContainer.AddChild(trophyLabel);
            
            // The bar is the panel width minus 305. Its fill is 5 px narrower and 10 px shorter
            // than the bar (27 against 37), and the fill offset of 5 centers it vertically.
            float trophyBarWidth = _centerPanel.AnchorBounds.Width - 305;
            _chapterProgressBar = new LabeledProgressBar("Menus/assets/png/" + Assets.common.img_skewed,
                "Menus/assets/png/" + Assets.common.img_skewed,
                new Rectangle(0, 0, _centerPanel.AnchorBounds.Width - 305, 37), new Rectangle(0, 0, trophyBarWidth - 5, 27), new Borders(0, 11, 0, 11),
                new Borders(0, 11, 0, 11), true, 35, "rajdhani_semibold", 0x2D3141, false);
            _chapterProgressBar.Name = "_chapterProgressBar";
            trophyContainer.AddChild(_chapterProgressBar);
            _chapterProgressBar.X = trophyIconBmp.X + trophyIconBmp.Width + 10;
            _chapterProgressBar.Y = trophyContainer.AnchorBounds.Height - _chapterProgressBar.AnchorBounds.Height - 15;
            // 0.5 is the initial value; OnPush sets the real trophy counts.
            _chapterProgressBar.CurrentValue = 0.5f;
            Colorize.Tint(_chapterProgressBar.Fill, 0xBAFF00, 100);
            Colorize.Tint(_chapterProgressBar.Bg, 0x587786, 100);
            _chapterProgressBar.Fill.X = 5;
            _chapterProgressBar.Fill.Y = 5;
            
            //REWARDS
            _rewardBox = new ContainerControl();
            _rewardBox.AnchorBounds = new Rectangle(0, 0, 120, 75);
            _rewardBox.X = _chapterProgressBar.X + _chapterProgressBar.Width + 10;
            _rewardBox.Y = _chapterProgressBar.Y + _chapterProgressBar.AnchorBounds.Height * 0.5f - _rewardBox.AnchorBounds.Height * 0.5f;
            trophyContainer.AddChild(_rewardBox);
            SkewedMask skewedMaskReward= new SkewedMask(_rewardBox.AnchorBounds.Width + 40, _rewardBox.AnchorBounds.Height,  18);
            skewedMaskReward.Alpha = 0.6f;
            skewedMaskReward.X = -25;
            _rewardBox.AddChild(skewedMaskReward);

            _rewardIco = new BitmapBase();
            _rewardBox.AddChild(_rewardIco);
            
            _rewardQuantity = new TextBase();
            _rewardQuantity.Name = "_rewardQuantity";
            _rewardQuantity.FontName = "rajdhani_semibold";
            _rewardQuantity.Align = TextFormatAlign.Right;
            _rewardQuantity.VAlign = TextFormatVAlign.Middle;
            _rewardQuantity.FontSize = 40;
            _rewardQuantity.TextColor = 0xB8F1FF;
            _rewardQuantity.Filters = TextColors.BlueShadow;
            _rewardQuantity.Width = _rewardBox.AnchorBounds.Width;
            _rewardQuantity.Height = _rewardBox.AnchorBounds.Height;
            _rewardQuantity.AntiSpillType = AntiSpillType.None;
            _rewardQuantity.Text = "menu.TROPHY_PROGRESS".LocString();
            _rewardQuantity.Y = _rewardBox.AnchorBounds.Height - _rewardQuantity.Height;
            _rewardBox.AddChild(_rewardQuantity);

            // The hit zone is added last so it covers the whole box above the icon and the amount.
            // OnPush gives it the reward token's tooltip.
            _rewardBoxTooltip = new ToolTipHitZone(_rewardBox.AnchorBounds.Width, _rewardBox.AnchorBounds.Height);
            _rewardBox.AddChild(_rewardBoxTooltip);
        }

        /// <summary>
        /// The right panel is anchored to the right and holds the race details panel. That panel
        /// receives the car-center action and the start action as callbacks.
        /// </summary>
        private void CreateRightPanel()
        {
            _rightPanel = new ContainerControl();
            _rightPanel.AnchorBounds = new Rectangle(0, 0, _rightPanelWidth, _window.content.AnchorBounds.Height - _bottomOffset);
            _rightPanel.AnchorReference = AnchorReference.Parent;
            _rightPanel.VAnchor = VerticalAnchor.Center;
            _rightPanel.HAnchor = HorizontalAnchor.Right;
            _window.content.AddChild(_rightPanel);
            
            _rightDetailsPanel = new RaceDetailsPanel(_rightPanelWidth, _window.content.AnchorBounds.Height - _bottomOffset, false);
            _rightPanel.AddChild(_rightDetailsPanel);
            _rightDetailsPanel.SetGoToCarCenterBtnAction(GoToCarCenter);
            _rightDetailsPanel.SetStartBtnAction(OnStartRace);

            // Besides the start action, tapping the start button also disables input on this
            // menu's children.
            _rightDetailsPanel.StartRaceBtn.TouchTap += OnTapStartButton;
        } 

        void OnTapStartButton(object sender, TouchEventArgs touchEvent)
        {
            MouseChildren = false;
        }
       
        /// <summary>
        /// Opens the car center for the same car on top of this menu.
        /// </summary>
        void GoToCarCenter()
        {
            CarCenterArgs args = new CarCenterArgs();
            args.CarID = _carInfo.Data.Id;
            MenuStack.Push(typeof(CarCenterV2), args);
        }
        
        /// <summary>
        /// Input stays disabled until the race launches or the player backs out. The rounded power
        /// rating is compared with the race's recommended value. For example, a rating of 412.6
        /// rounds to 413, and against a recommendation of 450 the warning popup is shown.
        /// </summary>
        void OnStartRace()
        {
            MouseChildren = false;
            _currentRaceToStart = _currentRace;
            var topSpeed = (int)GameMath.Round(_carInfo.Stats.ToPowerRating());
            var popupManager = Stage.GetRoot().PopupManager;
            if (topSpeed < _currentRace.PlayerCarPPRecommended)
            {
                PopupPrWaringArgs args = new PopupPrWaringArgs();
                args.CarInfo = _carInfo;
                args.PrRecommended = _currentRace.PlayerCarPPRecommended;
                // The handler is attached before the popup opens and detaches itself when the
                // warning popup closes.
                popupManager.CurrentPopupClose += OnCurrentPopupClose;
                popupManager.ShowPopup(new PopupData(typeof(PopupPrWarning), args));
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_start_race_generic");
            }
            else
            {
                PlayAnimOrStartRace();
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("sfx_pop_up_insufficient_ressources");
            }
        }

        /// <summary>
        /// Reacts only to the close of PopupPrWarning, and e.data must then be
        /// PopupPrWaringClosingArgs. RaceAnyway continues the launch; the non-close path re-enables
        /// input and opens the upgrade view; a plain close only re-enables input.
        /// </summary>
        private void OnCurrentPopupClose(PopupEventArgs e)
        {
            if (e.type == typeof(PopupPrWarning))
            {
                UserInterface.Managers.RootManager popupManagerBridge = Stage.GetRoot();
                popupManagerBridge.PopupManager.CurrentPopupClose -= OnCurrentPopupClose;
                PopupPrWaringClosingArgs closingArgs = e.data as PopupPrWaringClosingArgs;
                if (closingArgs.RaceAnyway)
                {
                    PlayAnimOrStartRace();
                }
                else if (!closingArgs.WasClose)
                {
                    MouseChildren = true;
                    OnUpgradeButton(null, null);
                }
                else
                {
                    MouseChildren = true;
                }
            }
        }
        
        /// <summary>
        /// When the player holds at least one key, the key animation plays and the launch waits on
        /// a delayed call of 2000. Without keys the launch starts immediately; the actual cost is
        /// settled in launchRacing.
        /// </summary>
        void PlayAnimOrStartRace()
        {
            var keysValue = Stage.World.GetInventory().GetToken(Constants.CURRENCYID_KEYS);
            if (keysValue > 0)
            {
                _rightDetailsPanel.StartKeyAnim();
                _startRaceDelay = Tween.DelayedCall(2000, OnStartRaceDelayed);
                
                // Takes the center of the right panel in the window content's space and converts
                // it to global coordinates, where the key payment display appears.
                Vector2 globalPos = new Vector2(_rightPanel.X + _rightPanel.AnchorBounds.Width * 0.5f, _rightPanel.Y + _rightPanel.AnchorBounds.Height * 0.5f);
                globalPos = _window.content.LocalToGlobal(globalPos);
                
                (Stage.GetRoot() as RootAction).DepositWidthdrawDisplayer.ShowSingleTokenPayement(Constants.CURRENCYID_KEYS.ToToken(), _currentRace.EntryCost, globalPos);
            }
            else
            {
                OnStartRaceDelayed(null);
            }
        }
        
        /// <summary>
        /// Resets the key animation, then launches the race that was captured when the start
        /// sequence began.
        /// </summary>
        void OnStartRaceDelayed(object sender)
        {
            _rightDetailsPanel.ResetKey();
            
            launchRacing(_carInfo.Data, _currentChapter, _currentRaceToStart);
        }

        /// <summary>
        /// Reads the race's cost from the progression, using the chapter id and the race index. It
        /// then passes the token ids and the amounts as two parallel lists to PurchaseIfNeeded,
        /// which reports its outcome to RaceCostValidate.
        /// </summary>
        private void launchRacing(Car carSelected, RaceChapter raceChapter, Race race)
        {
            var info = _racingProgression.GetRaceInformations(raceChapter.Id, race.Index);
            var cost = _racingProgression.GetCostForRace(ref info);
            _racingProgression.Inventory.PurchaseIfNeeded(
            cost.Select(c => c.Token.ID).ToList(),
            cost.Select(c => c.Amount).ToList(),
            InventoryComponent.OperationContext.EReason.Racing,
            RaceCostValidate,trackLocation:"raceTrials");
            
        }
        
        /// <summary>
        /// On success, builds the racing config from the car, the chapter and the captured race. It
        /// marks the HUD as about to load, and pops every menu above the HUD before launching; that
        /// pop runs this menu's OnPop cleanup. On failure, it only re-enables input.
        /// </summary>
        private void RaceCostValidate(bool valid)
        {
            //Money has been subtracted : time to set the params and start
            if (valid)
            {
                GameDll.World.GetGlobalComponent<AudioGlobalActorComponent>()?.StartAction("Play_sfx_trials_start_race");
                var param = new RacingProgression.RacingConfig();
                param.carId = _carInfo.Data.CarID;
                param.chapterId = _currentChapter.RaceChapterID;
                param.raceIndex = _currentRaceToStart.Index;
                param.racingMode = _currentRaceToStart.RacingMode;
                // A HUD menu must be on the stack, because the result of the cast is used without
                // a check.
                var hud = MenuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
                hud.IsGoingToLoad = true;
                MenuStack.PopAllAbove(typeof(HUD.HUD));
                _racingProgression.LaunchRace(param);
            }
            else
            {
                MouseChildren = true;
            }
        }

        /// <summary>
        /// Creates seven dimmed white stars in a horizontal layout with 4 px spacing, starting at
        /// (45, 18) in the left panel.
        /// </summary>
        void CreateStarContainer()
        {
            _starContainer = new ContainerControl();
            _starContainer.AnchorBounds = new Rectangle(0, 0, _leftPanel.AnchorBounds.Width, 37);
            _starContainer.Name = "_starContainer";
            _starContainer.X = 45;
            _starContainer.Y = 18;
            _leftPanel.AddChild(_starContainer);

            HorizontalLayout horizontalLayout = new HorizontalLayout();
            horizontalLayout.HAnchor = HorizontalAnchor.Center;
            horizontalLayout.VAnchor = VerticalAnchor.Top;
            horizontalLayout.HSpacing = 4;
            horizontalLayout.Container = _starContainer;
            
            _starList = new List<BitmapBase>();
            for (int i = 0; i < 7; i++)
            {
                var bit = new BitmapBase();
                bit.Img = "Menus/assets/png/" + Assets.common.icon_star_white;
                _starList.Add(bit);
                bit.Alpha = 0.4f;
                _starContainer.AddChild(bit);
            }

            horizontalLayout.UpdateLayout();
        }

        /// <summary>
        /// Places the blueprint bar 8 px below the stars and 10 px further left. The fill is inset
        /// by 2 px on each side, and the notification dot stays hidden until RefreshCarInfo decides
        /// otherwise.
        /// </summary>
        void CreateBlueprintContainer()
        {
            _blueprintQuantityContainer = new ContainerControl();
            _blueprintQuantityContainer.AnchorBounds = new Rectangle(0, 0, 184, 42);
            _blueprintQuantityContainer.X = _starContainer.X - 10;
            _blueprintQuantityContainer.Y = _starContainer.Y + _starContainer.AnchorBounds.Height + 8;
            _leftPanel.AddChild(_blueprintQuantityContainer);

            _bluePrintProgression = new SkewedLabeledProgressBar(new Rectangle(0, 0, _blueprintQuantityContainer.AnchorBounds.Width, _blueprintQuantityContainer.AnchorBounds.Height), new Rectangle(0, 0, _blueprintQuantityContainer.AnchorBounds.Width - 4, _blueprintQuantityContainer.AnchorBounds.Height - 4), 10, 10, 0x07172E, 0x16c9ff, true, 30, "rajdhani_semibold");
            _bluePrintProgression.Name = "_bluePrintProgression";
            _bluePrintProgression.CurrentValue = 0.5f;
            _blueprintQuantityContainer.AddChild(_bluePrintProgression);
            _bluePrintProgression.Fill.X = 2;
            _bluePrintProgression.Fill.Y = 2;
            _bluePrintProgression.IsTextValueRounded = true;
            _bluePrintProgression.AddIcon("Menus/assets/png/" + Assets.common.icon_blueprint);
            _bluePrintProgression.SetIconColor(0xffffff);
            _bluePrintProgression.AddNotificationDot();
            _bluePrintProgression.SetNotificationVisibility(false);
        }

        /// <summary>
        /// Stars at or beyond MaxRank are hidden. A star is fully opaque when Rank is not 0 and its
        /// index is below max(Rank, MinRank). For example, with MaxRank 5, MinRank 2 and Rank 1,
        /// stars 0 and 1 are lit, 2 to 4 are dim and 5 and 6 are hidden; with Rank 0, all five are
        /// dim.
        /// </summary>
        private void UpdateStars()
        {
            for (int i = 0; i < _starList.Count; i++)
            {
                if (i < _carInfo.Data.MaxRank)
                {
                    _starList[i].Visible = true;
                    if (_carInfo.Rank != 0 && i < Math.Max(_carInfo.Rank,_carInfo.Data.MinRank))
                    {
                        _starList[i].Alpha = 1f;
                    }
                    else
                    {
                        _starList[i].Alpha = 0.4f;
                    }
                }
                else
                {
                    _starList[i].Visible = false;
                }
            }
        }

        /// <summary>
        /// Pops only this menu.
        /// </summary>
        private void OnBackButton(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        /// <summary>
        /// Returns straight to the HUD by popping every menu above it.
        /// </summary>
        private void OnClose(object sender, TouchEventArgs touchEvent)
        {
            MenuStack.PopAllAbove(typeof(HUD.HUD));
        }
    }
}
