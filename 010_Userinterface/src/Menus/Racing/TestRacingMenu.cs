/*
 * Builds a full-screen menu that takes the player from a campaign list, to a race list (with a
 * chapter strip for story campaigns), to a list of eligible cars, and then launches a race through
 * RacingProgression. CreateList builds four ScrollingList widgets in Init, each starting with no
 * items. Setting a list's ItemCount fills it: its ItemData handler draws rows from the matching
 * backing list, and its ItemTap handler moves the selection forward. Only one stage is visible at
 * a time and _stage records which one, so the back button can step back a stage or pop the menu.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Game.Data;
using Game.Data.Cars;
using Game.Utils.Extensions;
using Game.Components.Gameplay.MiniGames.racing;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Utilities;

namespace UserInterface.Menus.Racing
{
    public class TestRacingMenu : Controls.MenuBase
    {
        /// <summary>
        /// Backing lists for the four scrolling lists. Each is replaced before its list's ItemCount
        /// is set, so an ItemIndex passed to a handler always indexes the list that matches the
        /// rows on screen.
        /// </summary>
        private List<RaceCampaign> _campaign = new List<RaceCampaign>();
        private List<RaceChapter> _raceChapters = new List<RaceChapter>();
        private List<Race> _races = new List<Race>();
        private List<Car> _cars = new List<Car>();
        /// <summary>
        /// Stage currently shown. The Show* methods set it and OnBack reads it to decide where the
        /// back button goes.
        /// </summary>
        private RacingSelectionStage _stage = RacingSelectionStage.ChooseCampaign;

        // Access the menu interaction bridge
        private Bridges.MenuInteractions _interactions => Root?.GetBridge<Bridges.MenuInteractions>();
        private Widgets.FancyButton _backButton;
        private ContainerControl _bgContainer;
        private ContainerControl _campaignContainer;
        private ScrollingList _campaignList;
        private ContainerControl _ChapterListContainer;
        private ScrollingList _ChapterList;
        private ContainerControl _RacesListContainer;
        private ScrollingList _RacesList;
        private ContainerControl _carSelectionContainer;
        private ScrollingList _carSelection;
        private Widgets.Toggle _playerSimulation;

        /// <summary>
        /// Current selections. OnValidateCost reads these fields, not its arguments, to build the
        /// race config, so each selection handler sets them before the race launches.
        /// </summary>
        private RaceCampaign _currentCampaign;
        private RaceChapter _currentChapter;
        private Race _currentRace;
        private Car _currentCar;

        /// <summary>
        /// Progress source read in Init. It drives row rendering, car eligibility, the default
        /// chapter and race, and launching the race.
        /// </summary>
        private RacingProgression _racingProgression;

        public TestRacingMenu()
        {
        }

        protected override void Init()
        {
            base.Init();

            // The menu's anchor bounds cover the whole local viewport, and every list size below
            // is derived from it.
            var r = LocalViewport;
            AnchorBounds = r;

            // Background
            _bgContainer = new ContainerControl();

            // A 1x1 white rectangle. It fills the screen only because its container is stretched
            // on both axes.
            var rect = new Sprite();
            rect.Graphics.BeginFill(Ixtarex.Engine.Color32.FromARGB(0xffffffff));
            rect.Graphics.DrawRect(0.0f, 0.0f, 1f, 1f);
            rect.Graphics.EndFill();
            _bgContainer.AddChild(rect);
            _bgContainer.HAnchor = HorizontalAnchor.Stretch;
            _bgContainer.VAnchor = VerticalAnchor.Stretch;
            AddChild(_bgContainer);

            // Back button
            var upStateBack = new Sprite();
            upStateBack.AddChild(new Controls.BitmapBase(Assets.common.btn_back, false));

            var overStateBack = new Sprite();
            var arrowBase = new Controls.BitmapBase(Assets.common.btn_back, false);
            // The hover and down state uses a tinted copy of the same back bitmap, so the button
            // shows a visual change on press.
            UserInterface.Utilities.Colorize.Tint(arrowBase, 0x00000000, 0.2f);
            overStateBack.AddChild(arrowBase);

            // The same sprite serves as both the over and down state. hitOvershoot widens the tap
            // area past the 200x200 button.
            _backButton = new Widgets.FancyButton(200, 200, upStateBack, overStateBack, overStateBack, hitOvershoot: 20);
            AddChild(_backButton);

            // Adding toggle for simulation
            // Button states
            var pressed = CreateTabButtonState(250, 75, "Sim", 0x6E7387, Assets.common.panel_bg, 0x343942);
            // The released state passes 0xFFFFFF as its background colour, which
            // CreateTabButtonState treats as "no tint". The pressed state gets a tinted panel
            // background.
            var released = CreateTabButtonState(250, 75, "Sim", 0xFFFFFF, Assets.friends.tab_bg, 0xFFFFFF);

            _playerSimulation = new Widgets.Toggle(250, 75, released, pressed, released, pressed);
            _playerSimulation.Anchor(HorizontalAnchor.Right, 20);
            _playerSimulation.Anchor(VerticalAnchor.Top, 20);
            // Simulation is off by default. Its value is only read when a race is launched.
            _playerSimulation.isOn = false;
            AddChild(_playerSimulation);

            // Campaign list
            var listBounds = new Rectangle(0, -100, r.Width / 2, r.Height - 300);
            _campaignContainer = CreateList(ref _campaignList, typeof(CampaignEntryView), listBounds, padding: new Borders());
            // ItemWidth is set on the view type itself, so every row of that type uses it. It is
            // assigned before any rows exist, because each list starts with zero items.
            CampaignEntryView.ItemWidth = _campaignContainer.Width;
            _campaignContainer.Name = "_campaignContainer";
            _campaignContainer.Visible = true;

            // Race list
            _RacesListContainer = CreateList(ref _RacesList, typeof(RaceEntryView), listBounds, padding: new Borders());
            RaceEntryView.ItemWidth = _RacesListContainer.Width;
            _RacesListContainer.Name = "_RacesListContainer";
            _RacesListContainer.Visible = false;

            // Car selection list
            _carSelectionContainer =
                CreateList(ref _carSelection, typeof(CarEntryView), listBounds, padding: new Borders());
            CarEntryView.ItemWidth = _carSelectionContainer.Width;
            _carSelectionContainer.Name = "_carSelectionContainer";
            _carSelectionContainer.Visible = false;


            // Chapter selection list
            var chaptersBounds = new Rectangle(0, 0, r.Width, 100);
            // The chapter strip is a horizontal list, full width and 100 px tall, anchored to the
            // bottom of the menu.
            _ChapterListContainer = CreateList(ref _ChapterList, typeof(ChapterEntryView), chaptersBounds, VerticalAnchor.Bottom, false);
            ChapterEntryView.ItemWidth = 350;
            _ChapterListContainer.Name = "_ChapterListContainer";
            _ChapterListContainer.Visible = false;

            _racingProgression = Stage.World.GetRacingProgression();

            // Handlers must be attached before ItemCount is set below, or OnCampaignSet would not
            // run for the first campaign rows.
            RegisterListeners();

            _campaign = RaceCampaigns.Table.ToList();
            // Defaults to the first campaign, or null if the table is empty. Tapping a row
            // replaces it.
            _currentCampaign = _campaign.FirstOrDefault();
            _campaignList.ItemCount = _campaign.Count;
        }

        /// <summary>
        /// Builds one visual state for the simulation toggle: a background bitmap stretched to
        /// width x height, tinted unless bgColor is the default 0xFFFFFF, plus a centred
        /// single-line label. The label starts 68 px from the left and fills the remaining width
        /// (for 250 wide, that is 182 px).
        /// </summary>
        private ContainerControl CreateTabButtonState(float width, float height, string text, uint textColor, string bgImg, uint bgColor = 0xFFFFFF)
        {
            var state = new ContainerControl();
            state.AnchorBounds = new Rectangle(0, 0, width, height);
            var bg = new Controls.BitmapBase(bgImg, false);
            bg.Width = width;
            bg.Height = height;
            if (bgColor != 0xFFFFFF)
                Utilities.Colorize.Tint(bg, bgColor, 100);
            state.AddChild(bg);

            var label = new Textfield();
            label.FontName = "rajdhani_semibold";
            label.TextColor = textColor;
            label.X = 68;
            label.Align = TextFormatAlign.Center;
            label.VAlign = TextFormatVAlign.Middle;
            label.AntiSpillType = AntiSpillType.None;
            label.FontSize = 35;
            label.Width = width - 68;
            label.Height = height;
            label.Text = text;
            label.Multiline = false;
            state.AddChild(label);

            return state;
        }

        /// <summary>
        /// Listeners are removed when focus is lost and added again when focus returns.
        /// </summary>
        protected override void OnFocusOut(object sender, EventArgs e)
        {
            // Nothing handles taps or row data while another menu has focus. OnFocusIn attaches
            // the handlers again.
            UnregisterListeners();
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            // Removing first keeps each handler attached only once.
            UnregisterListeners();
            RegisterListeners();
        }

        /// <summary>
        /// Adds a container with the given bounds to the menu, centred horizontally and anchored
        /// vertically by vAnchor. Inside it goes a ScrollingList of view type t, laid out
        /// vertically or horizontally with 10 px spacing. The container is returned and the list
        /// goes out through the ref parameter, so callers keep both.
        /// </summary>
        private ContainerControl CreateList(ref ScrollingList scrollList, Type t, Rectangle bound, VerticalAnchor vAnchor = VerticalAnchor.Top, bool isVertical = true, Borders padding = default)
        {
            var container = new ContainerControl();
            container.AnchorBounds = bound;
            container.HAnchor = HorizontalAnchor.Center;
            container.AnchorReference = AnchorReference.Parent;
            container.VAnchor = vAnchor;
            container.Padding = padding;
            AddChild(container);

            UILayout verticalLayout;
            if (isVertical)
            {
                var vl = new VerticalLayout();
                vl.VSpacing = 10;
                verticalLayout = vl;
            }
            else
            {
                var hl = new HorizontalLayout();
                hl.HSpacing = 10;
                verticalLayout = hl;
            }
            verticalLayout.HAnchor = HorizontalAnchor.Left;
            verticalLayout.VAnchor = VerticalAnchor.Top;

            // Inner and outer bounds both equal the container's size at the origin, so the list's
            // view and content areas start the same size.
            var innerBounds = new Rectangle()
            {
                X = 0,
                Y = 0,
                Width = container.AnchorBounds.Width,
                Height = container.AnchorBounds.Height
            };

            var outerBounds = new Rectangle()
            {
                X = 0,
                Y = 0,
                Width = container.AnchorBounds.Width,
                Height = container.AnchorBounds.Height
            };

            // A mask the size of the container clips rows that scroll past its edges. Mouse input
            // is disabled on it so it does not block taps on the rows beneath.
            var mask = new RectangleSprite(new Rectangle(0, 0, container.AnchorBounds.Width, container.AnchorBounds.Height), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
            mask.MouseEnabled = mask.MouseChildren = false;

            scrollList = new ScrollingList(t)
            {
                Layout = verticalLayout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = mask
            };
            scrollList.AddChild(mask);
            // Every list starts empty. It is filled later by setting ItemCount from its backing
            // list.
            scrollList.ItemCount = 0;

            container.AddChild(scrollList);

            return container;
        }

        /// <summary>
        /// The four ItemData handlers fill a recycled display row for index e.ItemIndex from the
        /// matching backing list. The cast assumes the row type that CreateList received for that
        /// list.
        /// </summary>
        private void OnCampaignSet(object sender, ListViewItemEventArgs e)
        {
            var itemData = _campaign.ElementAt(e.ItemIndex);
            var item = e.DisplayItem as CampaignEntryView;
            item.SetContent(itemData, _racingProgression);
        }

        private void OnRacesSet(object sender, ListViewItemEventArgs e)
        {
            var itemData = _races.ElementAt(e.ItemIndex);
            var item = e.DisplayItem as RaceEntryView;
            // Race rows also receive the current chapter, which OnChapterSelected or ShowRaceList
            // sets before the race list is filled.
            item.SetContent(itemData, _racingProgression, _currentChapter);
        }

        private void OnCarSet(object sender, ListViewItemEventArgs e)
        {
            var itemData = _cars.ElementAt(e.ItemIndex);
            var item = e.DisplayItem as CarEntryView;
            item.SetContent(itemData);
        }

        private void OnChapterSet(object sender, ListViewItemEventArgs e)
        {
            var itemData = _raceChapters.ElementAt(e.ItemIndex);
            var item = e.DisplayItem as ChapterEntryView;
            item.SetContent(itemData, _racingProgression);
        }

        /// <summary>
        /// Loads the tapped campaign's chapters and makes the first chapter current. Passing true
        /// to ShowRaceList then picks the default chapter from progress.
        /// </summary>
        private void OnCampaignSelected(object sender, ListViewItemEventArgs e)
        {
            _currentCampaign = _campaign.ElementAt(e.ItemIndex);
            _raceChapters = _currentCampaign.ChaptersList;
            _currentChapter = _raceChapters.FirstOrDefault();
            _races = _currentChapter.RaceList.ToList();
            ShowRaceList(true);
        }

        private void OnChapterSelected(object sender, ListViewItemEventArgs e)
        {
            _currentChapter = _raceChapters.ElementAt(e.ItemIndex);
            _races = _currentChapter.RaceList.ToList();
            ShowRaceList(false);
        }

        /// <summary>
        /// Keeps only cars that the current race accepts for this campaign and progress state. The
        /// car list and the boss shortcut both use this filtered set.
        /// </summary>
        private void OnRacesSelected(object sender, ListViewItemEventArgs e)
        {
            _currentRace = _races.ElementAt(e.ItemIndex);

            // Construct eligible car list depending on race condition
            _cars = Cars.Table.Where(c => _currentRace.IsValidForCar(c, _currentCampaign, _racingProgression)).ToList();

            // If chapter card is for boss, skip the selection and take the boss car
            if (_currentChapter.Type == ChapterType.Boss)
            {
                // A boss chapter fixes the player's car: the eligible car whose Id matches the
                // chapter's PlayerCarID. The race launches without showing the car stage.
                _currentCar = _cars.Where(c => c.Id == _currentChapter.PlayerCarID).FirstOrDefault();
                launchRacing(_currentCar, _currentChapter, _currentRace);
            }
            else
            {
                ShowCarList();
            }
        }

        private void OnCarSelected(object sender, ListViewItemEventArgs e)
        {
            _currentCar = _cars.ElementAt(e.ItemIndex);
            launchRacing(_currentCar, _currentChapter, _currentRace);
        }

        /// <summary>
        /// The back button steps back one stage: car list to race list, race list to campaign list,
        /// campaign list out of the menu.
        /// </summary>
        private void OnBack()
        {
            switch (_stage)
            {
                case RacingSelectionStage.ChooseCampaign:
                    Root.PopMenu();
                    break;
                case RacingSelectionStage.ChooseRace:
                    ShowCampaignList();
                    break;
                case RacingSelectionStage.ChooseCar:
                    // Passing false rebuilds the race list for the chapter that is still current,
                    // and the default race is chosen again from progress.
                    ShowRaceList(false);
                    break;
            }
        }

        private void ShowCampaignList()
        {
            _campaignContainer.Visible = true;
            _ChapterListContainer.Visible = false;
            _RacesListContainer.Visible = false;
            _carSelectionContainer.Visible = false;
            _stage = RacingSelectionStage.ChooseCampaign;
            // Clearing before setting ItemCount makes the rows ask for their data again from
            // _campaign.
            _campaignList.Clear();
            _campaignList.ItemCount = _campaign.Count;
        }

        private void ShowRaceList(bool updateChapterList)
        {
            _campaignContainer.Visible = false;
            // The chapter strip is shown only for campaigns of Story type. Other campaigns show
            // the race list alone.
            _ChapterListContainer.Visible = _currentCampaign.Type == ChapterType.Story;
            _RacesListContainer.Visible = true;
            _carSelectionContainer.Visible = false;
            _stage = RacingSelectionStage.ChooseRace;

            if (updateChapterList)
            {
                _ChapterList.Clear();
                _ChapterList.ItemCount = _raceChapters.Count();

                // Search for the last index played for default selection
                int chapterIndex = _raceChapters.FindLastIndex(rc => _racingProgression.GetRaceProgression(rc)?.GetRaceProgress(rc.RaceList.Count - 1)?.HasBronze == true);

                // Set to the following chapter, or the last one if reaching the end
                chapterIndex = GameMath.Clamp(chapterIndex + 1, 0, _raceChapters.Count - 1);

                _ChapterList.Value = chapterIndex;

                // OnChapterSelected is attached only while SelectedIndex is set, so the selection
                // goes through it and fills the race list for the default chapter via
                // ShowRaceList(false). Taps are handled through ItemTap instead.
                _ChapterList.ItemSelect += OnChapterSelected;
                _ChapterList.SelectedIndex = chapterIndex;
                _ChapterList.ItemSelect -= OnChapterSelected;
            }
            else
            {
                _RacesList.Clear();
                _RacesList.ItemCount = _races.Count();

                // Search for the last index played for default selection
                var chapterProgression = _racingProgression.GetRaceProgression(_currentChapter);
                // Finds the last race in the chapter with bronze, looked up by the race's own
                // Index. A chapter with no progress data gives -1.
                int raceIndex = _races.FindLastIndex(r => chapterProgression?.GetRaceProgress(r.Index)?.HasBronze == true);

                // Set to the following race, or the last one if reaching the end
                raceIndex = GameMath.Clamp(raceIndex + 1, 0, _races.Count - 1);

                _RacesList.Value = raceIndex;
            }
        }

        private void ShowCarList()
        {
            _campaignContainer.Visible = false;
            _ChapterListContainer.Visible = false;
            _RacesListContainer.Visible = false;
            _carSelectionContainer.Visible = true;
            _stage = RacingSelectionStage.ChooseCar;
            _carSelection.Clear();
            // Fills the car list from the eligible cars that OnRacesSelected built.
            _carSelection.ItemCount = _cars.Count();
        }

        private void launchRacing(Car carSelected, RaceChapter raceChapter, Race race)
        {
            // Any cost check is treated as passed at once, so the launch goes straight to
            // OnValidateCost.
            OnValidateCost(true);
        }

        private void OnValidateCost(bool success)
        {
            if (success)
            {
                // The config takes car, chapter, race index and racing mode from the current
                // selections. The simulation flag comes from the toggle's state at launch time.
                var config = new RacingProgression.RacingConfig();
                config.carId = _currentCar.CarID;
                config.chapterId = _currentChapter.RaceChapterID;
                config.raceIndex = _currentRace.Index;
                config.racingMode = _currentRace.RacingMode;
                config.isPlayerSimulation = _playerSimulation.isOn;
                _racingProgression.LaunchRace(config);
            }
        }


        /// <summary>
        /// RegisterListeners and UnregisterListeners must handle the same set of handlers.
        /// OnFocusIn calls unregister and then register, so each handler stays attached only once.
        /// </summary>
        private void RegisterListeners()
        {
            _campaignList.ItemData += OnCampaignSet;
            _campaignList.ItemTap += OnCampaignSelected;
            _RacesList.ItemData += OnRacesSet;
            _RacesList.ItemTap += OnRacesSelected;
            _carSelection.ItemData += OnCarSet;
            _carSelection.ItemTap += OnCarSelected;
            _ChapterList.ItemData += OnChapterSet;
            _ChapterList.ItemTap += OnChapterSelected;
            _backButton.onClick += OnBack;
        }

        private void UnregisterListeners()
        {
            _campaignList.ItemData -= OnCampaignSet;
            _campaignList.ItemTap -= OnCampaignSelected;
            _RacesList.ItemData -= OnRacesSet;
            _RacesList.ItemTap -= OnRacesSelected;
            _carSelection.ItemData -= OnCarSet;
            _carSelection.ItemTap -= OnCarSelected;
            _ChapterList.ItemData -= OnChapterSet;
            _ChapterList.ItemTap -= OnChapterSelected;
            _backButton.onClick -= OnBack;
        }

        /// <summary>
        /// The order follows the forward flow through the menu. OnBack relies on these three values
        /// only.
        /// </summary>
        private enum RacingSelectionStage
        {
            ChooseCampaign,
            ChooseRace,
            ChooseCar
        }
    }
}
