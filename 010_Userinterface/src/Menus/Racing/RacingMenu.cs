/*
 * Builds a racing menu in a titled window: a left column with two mode buttons, three list panels
 * that share the centre space, and a footer row of car-class tabs. The selected class, chapter,
 * race and car, the current chapter type and the backing lists that feed the scrolling lists are
 * all kept in fields that every handler reads and rewrites. Init fills the race list in Series
 * mode for the first car class. In Series, a tap on a race opens the car list and a tap on a car
 * launches the race. In Trials, a tap on a chapter opens its races with the chapter's player car,
 * and a tap on a race launches it. Launching hands the car, chapter and race index to the world's
 * racing progression.
 */
using System.Linq;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Menus.Racing;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Data;
using Game.Data.Cars;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Util;
using Ixtarex.Logs;
using System;
using System.Collections.Generic;
using UserInterface.Menus.HUD;
using Ixtarex.Aspects;
using UserInterface.Widgets.FlatGrey;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data.Generic;
using Game.Utils.Extensions;
using Game.Components.Gameplay;

namespace UserInterface.Menus.Racing
{
    public class RacingMenu : MenuBase
    {
        /// <summary>
        /// Looked up from Root on every read, and null whenever Root is null.
        /// </summary>
        MenuInteractions _interactions { get => Root?.GetBridge<MenuInteractions>(); }

        private TopBarWindow               _window;
        private FancyButton                _playButton;
        private ContainerControl           _leftContainer;
        private VerticalLayout             _leftContainerLayout;
        private SelectModeButton           _seriesButton;
        private SelectModeButton           _trialsButton;
        private FancyButton                _dailyRun;
        private ContainerControl           _raceListContainer;
        private ScrollingList              _raceList;
        private ContainerControl           _chapterTrialsListContainer;
        private ScrollingList              _chapterTrialsList;
        private ContainerControl           _carListContainer;
        private ScrollingList              _carList;
        private ContainerControl           _footerContainer;
        /// <summary>
        /// Height kept free at the bottom of the window content. All list panels and the left
        /// column subtract it from the content height, and the footer uses it as its own height.
        /// With a content height of 900, each panel is 750 tall.
        /// </summary>
        private float                      _footerHeigt = 150;

        /// <summary>
        /// Replaced in Init by the Id of the first car class. It becomes null if the class table is
        /// empty, and each later list query depends on it.
        /// </summary>
        private string _carClassSelected = string.Empty;
        private Game.Data.RaceChapter      _chapterSelected = null;
        private Game.Data.Race             _raceSelected = null;
        private Game.Data.Cars.Car               _carSelected = null;

        /// <summary>
        /// Decides which panel a tab or list tap leads to, and whether a race tap opens the car
        /// list or launches.
        /// </summary>
        private ChapterType _currentCampaignType;
        /// <summary>
        /// Backing list for the chapter list. The item handlers index into these lists, so each
        /// list's ItemCount must be set from the same list it reads.
        /// </summary>
        private List<Game.Data.RaceChapter> _raceChapters = new List<Game.Data.RaceChapter>();
        /// <summary>
        /// Can be null when no class or chapter is selected. The race list's ItemCount is then 0,
        /// so OnRaceSet is not asked for items.
        /// </summary>
        private List<Game.Data.Race> _races = new List<Game.Data.Race>();
        private List<Game.Data.Cars.Car> _cars = new List<Game.Data.Cars.Car>();

        public RacingMenu()
        {
        }

        protected override void Init()
        {
            base.Init();
            // Only used to size the background window.
            Rectangle rect = LocalViewport;

            // Background window
            Vector2 bgSize = MenuUtils.GetMenuSize(rect, 0.0f, 0.0f); // Using the MenuUtils.GetMenuSize function to easily change the menu size if needed
            // The vertical padding is the HUD top bar height less 60.
            _window = new TopBarWindow(bgSize.X, bgSize.Y, LocStringExtensions.LocString("menu.RACING_MENU", false), TopBarWindow.Style.LargeMenu) { HAnchor = HorizontalAnchor.Center, VAnchor = VerticalAnchor.Center, VPadding = HUD.HUD.topBarHeight - 60 };
            AddChild(_window);

            // Load the logo image
            BitmapBase background = new BitmapBase();
            background.Img = tle.img_event_speedcontrol;
            // Setting Width scales the image horizontally. ScaleY copies that scale so the aspect
            // ratio holds. This must happen before ScaleX is negated, or the image would also flip
            // vertically.
            background.Width = _window.content.AnchorBounds.Width;
            background.ScaleY = background.ScaleX;
            background.Y = -60;
            // A negative ScaleX mirrors the image around its origin, so it now extends to the
            // left. Setting X to the width moves it back over the content area.
            background.ScaleX = -background.ScaleX;
            background.X = background.Width;

            _window.content.AddChild(background);

            // The mask matches the background's -60 offset and limits the image to 920 units of
            // height. Anything below that is cut off.
            Sprite maskBg = Draw.DrawRectangle(_window.content.AnchorBounds);
            maskBg.Y = -60;
            maskBg.Height = 980 -60;

            _window.content.AddChild(maskBg);
            background.Mask = maskBg;

            // Taken before the panels are built, so the footer and lists start from the first
            // class in table order.
            _carClassSelected = CarClasses.Table.ToList()?.FirstOrDefault()?.Id;
            _currentCampaignType = ChapterType.Series;
                        
            // Every list and container must exist before the item counts below are set, because
            // setting ItemCount can make a list request items through its handlers.
            CreateLeftPanel();
            CreateRaceListPanel();
            CreateCarListPanel();
            CreateChapterListPanel();
            CreateFooter();
            
            // Init matches chapters with IsValidForClass, whereas tab and mode changes filter them
            // through updateChapterList.
            _raceChapters = RaceChapters.Table.Where(rc => rc.Type == _currentCampaignType && rc.IsValidForClass(_carClassSelected)).ToList();
            _chapterSelected = _raceChapters.FirstOrDefault();
            // Filled even though the chapter panel starts hidden, so switching to Trials without a
            // tab tap still shows entries.
            _chapterTrialsList.ItemCount = _raceChapters.Count;

            // When no class or chapter is selected the race list is null, and the item count below
            // falls back to 0.
            _races = _carClassSelected != null && _chapterSelected != null ? _chapterSelected.RaceList.ToList() : null;
            _raceList.ItemCount = _races != null ? _races.Count : 0;
            _raceSelected = _races?.FirstOrDefault();

            // Falls back to an empty list rather than null, so _cars.Count() is always safe here.
            _cars = _chapterSelected != null ? Cars.Table.Where(c => _chapterSelected.IsValidForClass(c.CarClass.Id)).ToList() : new List<Game.Data.Cars.Car>();
            _carList.ItemCount = _cars.Count();

            // Series is the starting mode, so only the race list is shown.
            _chapterTrialsListContainer.Visible = false;
            _raceListContainer.Visible = true;
            _carListContainer.Visible = false;
        }

        private void CreateLeftPanel()
        {
            _leftContainer = new ContainerControl();
            _leftContainer.HAnchor = HorizontalAnchor.LEFT;
            // Takes the left third of the content width. With a content width of 1800, this column
            // is 600 wide.
            _leftContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width / 3, _window.content.AnchorBounds.Height - _footerHeigt);
            _window.content.AddChild(_leftContainer);

            _leftContainerLayout = new VerticalLayout();
            _leftContainerLayout.VSpacing = 5.0f;
            _leftContainerLayout.HAnchor = HorizontalAnchor.Center;
            _leftContainerLayout.VAnchor = VerticalAnchor.TOP;
            _leftContainerLayout.Container = _leftContainer;

            // Modes Button
            _seriesButton = new SelectModeButton(_leftContainer.AnchorBounds.Width, "Series");
            _leftContainer.AddChild(_seriesButton);
            _trialsButton = new SelectModeButton(_leftContainer.AnchorBounds.Width, "Trials");
            _leftContainer.AddChild(_trialsButton);
            
            _leftContainerLayout.UpdateLayout();
        }

        /// <summary>
        /// Rebuilds the race list for a chapter. _races becomes null if the class or chapter is
        /// missing. Clear runs before the new ItemCount so existing entries are dropped before the
        /// list asks for data again. The first race, or null, becomes the selection.
        /// </summary>
        private void updateRaceList(Game.Data.RaceChapter raceChapter)
        {
            _races = _carClassSelected != null && raceChapter != null ? raceChapter.RaceList.ToList() : null;

            _raceList.Clear();
            _raceList.ItemCount = _races != null ? _races.Count : 0;
            
            _raceSelected = _races?.FirstOrDefault();
        }

        /// <summary>
        /// Selects cars by whether the chapter accepts their class. The chapter must be non-null,
        /// because the filter calls it for every car. The first car of the result, or null, becomes
        /// the selection.
        /// </summary>
        private void updateCarList(Game.Data.Race race, Game.Data.RaceChapter raceChapter)
        {
            _cars = Cars.Table.Where(c => raceChapter.IsValidForClass(c.CarClass.Id)).ToList();

            _carList.Clear();
            _carList.ItemCount = _cars != null ? _cars.Count : 0;

            _carSelected = _cars?.FirstOrDefault();
        }

        /// <summary>
        /// Matches chapters whose class reference Id equals the given class exactly and whose type
        /// matches. An empty result leaves _chapterSelected null, which then empties the race list
        /// in updateRaceList.
        /// </summary>
        private void updateChapterList(string ClassType, ChapterType type)
        {
            _raceChapters = RaceChapters.Table.Where(rc => rc.CarClassRef.Id == ClassType && rc.Type == type).ToList();

            _chapterTrialsList.Clear();
            _chapterTrialsList.ItemCount = _raceChapters.Count();

            _chapterSelected = _raceChapters.FirstOrDefault();
        }

        private void CreateRaceListPanel()
        {
            _raceListContainer = new ContainerControl();
            // The race, car and chapter panels all use these bounds: two thirds of the content
            // width, centred and stacked on each other. With a content width of 1800, each is 1200
            // wide. Only Visible decides which one shows.
            _raceListContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width / 3 * 2, _window.content.AnchorBounds.Height - _footerHeigt);
            _raceListContainer.HAnchor = HorizontalAnchor.Center;
            _window.content.AddChild(_raceListContainer);

            // Set Race List Entries Width
            SeriesRaceEntryView.ItemWidth = _raceListContainer.AnchorBounds.Width;

            VerticalLayout layout = new VerticalLayout();
            layout.VSpacing = 10.0f;
            layout.HAnchor = HorizontalAnchor.LEFT;
            layout.VAnchor = VerticalAnchor.TOP;

            Rectangle showRect = new Rectangle(0, 0, _raceListContainer.AnchorBounds.Width, _raceListContainer.AnchorBounds.Height);
            Rectangle dragRect = new Rectangle(0, 0, _raceListContainer.AnchorBounds.Width, _raceListContainer.AnchorBounds.Height);
            // The scroll mask covers the whole panel. Mouse input is disabled on it so it doesn't
            // take taps meant for the list entries.
            RectangleSprite scrollMask = new RectangleSprite(new Rectangle(0, 0, _raceListContainer.AnchorBounds.Width, _raceListContainer.AnchorBounds.Height), Color32.Black, Color32.Black, 1, -1, -1);
            scrollMask.MouseEnabled = scrollMask.MouseChildren = false;

            // The list creates SeriesRaceEntryView instances itself and raises ItemData whenever
            // an entry needs content for an index.
            _raceList = new ScrollingList(typeof(SeriesRaceEntryView))
            {                
                Layout = layout,
                InnerBounds = showRect,
                OuterBounds = dragRect,
                Mask = scrollMask,
            };

            _raceList.ItemData += OnRaceSet;

            _raceList.AddChild(scrollMask);
            // Starts empty; Init and the update methods set the real count.
            _raceList.ItemCount = 0;
            _raceListContainer.AddChild(_raceList);

            _raceListContainer.Visible = false;
        }

        private void CreateCarListPanel()
        {
            _carListContainer = new ContainerControl();
            _carListContainer.HAnchor = HorizontalAnchor.Center;
            _carListContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width / 3 * 2, _window.content.AnchorBounds.Height - _footerHeigt);
            _window.content.AddChild(_carListContainer);

            // Set Car List Entries Width
            RaceCarView.ItemWidth = _carListContainer.AnchorBounds.Width;

            VerticalLayout layout = new VerticalLayout();
            layout.VSpacing = 10.0f;
            layout.HAnchor = HorizontalAnchor.RIGHT;
            layout.VAnchor = VerticalAnchor.TOP;

            Rectangle showRect = new Rectangle(0, 0, _carListContainer.AnchorBounds.Width, _carListContainer.AnchorBounds.Height);
            Rectangle dragRect = new Rectangle(0, 0, _carListContainer.AnchorBounds.Width, _carListContainer.AnchorBounds.Height);
            RectangleSprite scrollMask = new RectangleSprite(new Rectangle(0, 0, _carListContainer.AnchorBounds.Width, _carListContainer.AnchorBounds.Height), Color32.Black, Color32.Black, 1, -1, -1);
            scrollMask.MouseEnabled = scrollMask.MouseChildren = false;

            _carList = new ScrollingList(typeof(RaceCarView))
            {                
                Layout = layout,
                InnerBounds = showRect,
                OuterBounds = dragRect,
                Mask = scrollMask,
            };

            _carList.ItemData += OnCarSet;

            _carList.AddChild(scrollMask);
            _carList.ItemCount = 0;
            _carListContainer.AddChild(_carList);

            _carListContainer.Visible = false;
        }

        private void CreateChapterListPanel()
        {
            _chapterTrialsListContainer = new ContainerControl();
            _chapterTrialsListContainer.HAnchor = HorizontalAnchor.Center;
            _chapterTrialsListContainer.AnchorBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width / 3 * 2, _window.content.AnchorBounds.Height - _footerHeigt);
            _window.content.AddChild(_chapterTrialsListContainer);

            // Set Chapter List Entries Width
            RaceChapterView.ItemWidth = _chapterTrialsListContainer.AnchorBounds.Width;

            VerticalLayout layout = new VerticalLayout();
            layout.VSpacing = 10.0f;
            layout.HAnchor = HorizontalAnchor.RIGHT;
            layout.VAnchor = VerticalAnchor.TOP;

            Rectangle showRect = new Rectangle(0, 0, _chapterTrialsListContainer.AnchorBounds.Width, _chapterTrialsListContainer.AnchorBounds.Height);
            Rectangle dragRect = new Rectangle(0, 0, _chapterTrialsListContainer.AnchorBounds.Width, _chapterTrialsListContainer.AnchorBounds.Height);
            RectangleSprite scrollMask = new RectangleSprite(new Rectangle(0, 0, _chapterTrialsListContainer.AnchorBounds.Width, _chapterTrialsListContainer.AnchorBounds.Height), Color32.Black, Color32.Black, 1, -1, -1);
            scrollMask.MouseEnabled = scrollMask.MouseChildren = false;

            _chapterTrialsList = new ScrollingList(typeof(RaceChapterView))
            {
                Layout = layout,
                InnerBounds = showRect,
                OuterBounds = dragRect,
                Mask = scrollMask,
            };

            _chapterTrialsList.ItemData += OnChapterSet;

            _chapterTrialsList.AddChild(scrollMask);
            _chapterTrialsList.ItemCount = 0;
            _chapterTrialsListContainer.AddChild(_chapterTrialsList);

            _chapterTrialsListContainer.Visible = false;
        }

        private void OnRaceSet(object sender, ListViewItemEventArgs e)
        {
            // The cast assumes the list's display items are SeriesRaceEntryView, which matches the
            // type passed when the list was created. The index is passed on so the entry can show
            // its position.
            SeriesRaceEntryView entryView = e.DisplayItem as SeriesRaceEntryView;
            Game.Data.Race race = _races[e.ItemIndex];
            entryView.SetContent(race, e.ItemIndex);
        }

        private void OnChapterSet(object sender, ListViewItemEventArgs e)
        {
            // The index comes from the list and stays inside _raceChapters because ItemCount was
            // set from this same list.
            Game.Data.RaceChapter raceChapter = _raceChapters.ElementAt(e.ItemIndex);
            RaceChapterView entryView = e.DisplayItem as RaceChapterView;
            entryView.SetContent(raceChapter);
        }

        private void OnCarSet(object sender, ListViewItemEventArgs e)
        {
            // Indexes the same _cars list that set the car list's ItemCount.
            Game.Data.Cars.Car car = _cars.ElementAt(e.ItemIndex);
            RaceCarView entryView = e.DisplayItem as RaceCarView;
            entryView.SetContent(car);
        }

        /// <summary>
        /// Does nothing when the world has no racing progression. Otherwise all three arguments are
        /// dereferenced, so none may be null.
        /// </summary>
        private void launchRacing(Game.Data.Cars.Car carSelected, Game.Data.RaceChapter raceChapter, Game.Data.Race race)
        {
            RacingProgression racingProgression = Stage.World.GetRacingProgression();
            if (racingProgression != null)
            {
                RacingProgression.RacingConfig config = new RacingProgression.RacingConfig();
                config.carId = carSelected.CarID;
                config.chapterId = raceChapter.RaceChapterID;
                config.raceIndex = race.Index;
                // The mode is the race's own (the trophies are counted by it), both from the series path and the
                // trials path.
                config.racingMode = race.RacingMode;

                racingProgression.LaunchRace(config);
            }
        }

        /// <summary>
        /// Acts only in Trials. It shows the race list for the tapped chapter and picks the car
        /// whose CarID equals the chapter's PlayerCarID. If no car matches, _carSelected is null.
        /// </summary>
        private void ChapterSelect(object sender, ListViewItemEventArgs e)
        {
            // trial
            if (_currentCampaignType == ChapterType.Trials)
            {
                _chapterTrialsListContainer.Visible = false;
                _raceListContainer.Visible = true;
                _carListContainer.Visible = false;

                _chapterSelected = _raceChapters[e.ItemIndex];
                updateRaceList(_chapterSelected);

                _carSelected = Cars.Table.Where(c => c.CarID == _chapterSelected.PlayerCarID).FirstOrDefault();
            }
        }

        /// <summary>
        /// In Series, the race tap moves to the car list so the player can choose a car. In Trials,
        /// it launches at once with the car chosen in ChapterSelect.
        /// </summary>
        private void RaceSelect(object sender, ListViewItemEventArgs e)
        {
            // series
            if (_currentCampaignType == ChapterType.Series)
            {
                _chapterTrialsListContainer.Visible = false;
                _raceListContainer.Visible = false;
                _carListContainer.Visible = true;

                _raceSelected = _races[e.ItemIndex];
                updateCarList(_raceSelected, _chapterSelected);
            }
            else
            {
                _raceSelected = _races[e.ItemIndex];
                launchRacing(_carSelected, _chapterSelected, _raceSelected);
            }
        }

        private void CarSelected(object sender, ListViewItemEventArgs e)
        {
            if (_currentCampaignType == ChapterType.Series)
            {
                // Recomputes the same filter over the same table that updateCarList used, so index
                // e.ItemIndex lands on the car shown at that position in the car list.
                _carSelected = Cars.Table.Where(c => _chapterSelected.IsValidForClass(c.CarClass.Id)).ElementAt(e.ItemIndex);
                launchRacing(_carSelected, _chapterSelected, _raceSelected);
            }
        }

        /// <summary>
        /// The footer is added to the menu itself, not to the window content. It spans the window
        /// width and is anchored to the bottom.
        /// </summary>
        private void CreateFooter()
        {
            _footerContainer = new ContainerControl();
            _footerContainer.AnchorBounds = new Rectangle(0, 0, _window.AnchorBounds.Width, _footerHeigt);
            _footerContainer.VAnchor = VerticalAnchor.BOTTOM;
            AddChild(_footerContainer);

            // Splits the window width evenly among the classes. With a width of 1800 and 6
            // classes, each tab is 300 wide and tab i sits at x = 300 * i. With no classes the
            // loop does not run.
            float itemSize = _window.AnchorBounds.Width / CarClasses.Table.Count;

            for (int i = 0; i < CarClasses.Table.Count; i++)
            {
                CarClassItem entry = new CarClassItem(itemSize);
                entry.X = entry.AnchorBounds.Width * i;
                // Each tab has the same handler, which reads the tapped tab from the event's
                // CurrentTarget.
                entry.TouchTap += OnClickTab;
                entry.SetContent(CarClasses.Table.ElementAt(i));
                entry.Label = CarClasses.Table.ElementAt(i).ClassLetter;
                _footerContainer.AddChild(entry);
            }
        }

        /// <summary>
        /// Assumes every child of the footer is a CarClassItem; any other child would give a null
        /// from the cast.
        /// </summary>
        private void UnSelectAllTabs()
        {
            for (int i = 0; i < _footerContainer.NumChildren; i++)
            {
                (_footerContainer.GetChildAt(i) as CarClassItem).Selected = false;
            }
        }

        /// <summary>
        /// Clears all tab highlights, then marks the tapped tab and makes its class the selection.
        /// The panel for the current mode is shown, and the car list is always hidden.
        /// </summary>
        private void OnClickTab(object sender, TouchEventArgs touchEvent)
        {
            UnSelectAllTabs();

            CarClassItem entry = touchEvent.CurrentTarget as CarClassItem;
            entry.Selected     = true;

            _carClassSelected  = entry.Data.Id;

            _chapterTrialsListContainer.Visible = _currentCampaignType == ChapterType.Trials;
            _raceListContainer.Visible = _currentCampaignType == ChapterType.Series;
            _carListContainer.Visible = false;

            // Both branches rebuild the chapter list. Series also rebuilds the races from the
            // first chapter of the new class, because Series shows races without a chapter tap.
            if (_currentCampaignType == ChapterType.Trials)
                updateChapterList(_carClassSelected, _currentCampaignType);
            else
            {
                updateChapterList(_carClassSelected, _currentCampaignType);
                updateRaceList(_chapterSelected);
            }
        }

        /// <summary>
        /// Uses the buttons and lists that Init creates, so it must run after Init.
        /// </summary>
        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            _seriesButton.TouchTap += OnSelectMode;
            _trialsButton.TouchTap += OnSelectMode;
            _carList.ItemTap += CarSelected;
            _chapterTrialsList.ItemTap += ChapterSelect;
            _raceList.ItemTap += RaceSelect;
        }

        /// <summary>
        /// Removes exactly the handlers added in RegisterBaseListeners.
        /// </summary>
        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            _seriesButton.TouchTap -= OnSelectMode;
            _trialsButton.TouchTap -= OnSelectMode;
            _carList.ItemTap -= CarSelected;
            _chapterTrialsList.ItemTap -= ChapterSelect;
            _raceList.ItemTap -= RaceSelect;
        }

        private void OnSelectMode(object sender, TouchEventArgs touchEvent)
        {
            // Any target other than the Series button is treated as the Trials button.
            if (touchEvent.CurrentTarget == _seriesButton)
            {
                _raceListContainer.Visible = true;
                _currentCampaignType = ChapterType.Series;

                _chapterTrialsList.Clear();
                // Series has no chapter step, so the first chapter of the class is picked
                // automatically and its races are listed.
                updateChapterList(_carClassSelected, _currentCampaignType);
                updateRaceList(_chapterSelected);

                _chapterTrialsListContainer.Visible = false;
                _raceListContainer.Visible = true;
                _carListContainer.Visible = false;                
            }
            else
            {
                _currentCampaignType = ChapterType.Trials;
                // Trials stops at the chapter list; races appear only after a chapter is tapped.
                updateChapterList(_carClassSelected, _currentCampaignType);
                _chapterTrialsListContainer.Visible = true;
                _raceListContainer.Visible = false;
                _carListContainer.Visible = false;
            }
        }

        public void SetContent()
        {
            AlignAssets();
        }

        protected override void AddFocusedListeners()
        {
            base.AddFocusedListeners();

            // Attached only while the menu has focus and removed in RemoveFocusedListeners.
            _window.closeButton.TouchTap += Close; // This is a generic close button to close the entire menu.
        }

        protected override void RemoveFocusedListeners()
        {
            base.RemoveFocusedListeners();

            _window.closeButton.TouchTap -= Close;
        }

        private void Close(object sender, TouchEventArgs touchEvent)
        {
            // Closes the menu by removing the top entry of the menu stack.
            MenuStack.Pop();
        }

        private void AlignAssets()
        {
        }


        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            //Activate Animations on Push. We don't want them playing when window is out of stage/window/screen.
            NeedsAdvance = true;

            AlignAssets();            
        }

        /// <summary>
        /// Stops requesting updates once the menu has left the stage. OnPush sets NeedsAdvance
        /// again when the menu is pushed back.
        /// </summary>
        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            if (Stage == null)
            {
                NeedsAdvance = false;
                return;
            }

            NeedsAdvance = true;
        }

        protected override void OnPop(object sender, System.EventArgs e)
        {
            base.OnPop(sender, e);
        }

        private void StartRace()
        {
        }
    }
}
