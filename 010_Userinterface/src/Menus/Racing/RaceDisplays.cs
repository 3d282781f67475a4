/*
 * Builds two racing menu widgets: a pre-race intro panel and a class-letter badge. The intro panel
 * waits until it is added to the stage, then stacks four bands inside one inner container: chapter
 * label, track name, race-type icon with title, and description. Each band is a nine-slice
 * background with text on top. The band texts come from the current mini-game event, the chapter
 * type and the race's trophy condition id ("Practice" or "Boss"). The badge keeps its size and
 * font in fields, and its property setters push changes to the background and letter built by
 * Init, which both constructors run first.
 */
using System;
using System.Linq;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Data.MiniGameEvents.Extensions;
using Game.Data.SemEvents;
using Game.Utils;
using UI = Ixtarex.Engine.UI;
using SemEvents = Game.Data.SemEvents;

namespace UserInterface.Menus.Racing
{
    /// <summary>
    /// Intro panel for a race: it holds the chapter, race and manager given to the constructor and
    /// creates no children until AddedToStage fires.
    /// </summary>
    class IntroRaceDataDisplayer : ContainerControl
    {
        private ContainerControl _container;
        private NineSliceSprite _raceChapterBG;
        private NineSliceSprite _raceNameBG;
        private TextBase _raceChapterId;
        private TextBase _raceName;
        private NineSliceSprite _raceTypeBG;
        private NineSliceSprite _descriptionBG;
        private BitmapBase _flags;
        private TextBase _typeName;
        private TextBase _typeDescription;
        private Race _race;
        private RaceChapter _chapter;
        private RaceManager _raceManager;
        /// <summary>
        /// Re-evaluated on every access, and null when the current mini-game component is not a
        /// RacingEventComponent; all uses below go through null-conditional access.
        /// </summary>
        private RacingEventComponent _currentEvent =>
            GameApplication.Instance.World.CurrentMiniGameComponent() as
                RacingEventComponent;

        /// <summary>
        /// Only stores references; the children are built later in Init, so the text fields stay
        /// null until the control reaches the stage.
        /// </summary>
        public IntroRaceDataDisplayer(RaceChapter currentChapter,Race currentRace, RaceManager raceManager)
        {
            _race = currentRace;
            _chapter = currentChapter;
            _raceManager = raceManager;
            AddedToStage += Init;
        }

        private void Init(object sender, EventArgs e)
        {
            _container = new ContainerControl();
            AddChild(_container);

            // Each background is widened by safeArea.Left and shifted left by 50 + safeArea.Left,
            // so it bleeds past the screen edge while its right edge stays put. For example, with
            // Left = 40 the chapter band is 590 wide at X = -90 and still ends at 500.
            var safeArea = PlatformInfo.SafeArea;

            _raceChapterBG = new NineSliceSprite("Menus/assets/png/" +
                                                 speed_control.speed_bg,
                550 + safeArea.Left,
                70, 0, 50, 0, 50);
            _raceChapterBG.X = -50 - safeArea.Left;
            _raceChapterBG.Y = 0;
            _container.AddChild(_raceChapterBG);

            // This starting text is always replaced, because each of the three branches below
            // assigns Text.
            _raceChapterId = CreateText($"{_chapter.Name.LocString()} #{_race.Index}", 800, 70, 40, 0xeaecf6);
            _raceChapterId.X = 50;
            _raceChapterId.Y = 0;
            _container.AddChild(_raceChapterId);

            // If the race in the manager's current config is in the current event chapter's race
            // list, the label shows the event sponsor's title, or an empty string when there is no
            // sponsor.
            if (_currentEvent?.Event?.Chapter?.RaceList?.FirstOrDefault(race => race == _raceManager.currentConfig.Race) is {} ){
                _raceChapterId.Text = _currentEvent?.Event?.Sponsor?.Title ?? "";
            }
            else if (_chapter.Type == ChapterType.Series)
            {
                // Both arguments are 1-based: a chapter at list index 2 with race Index 0 gives 3
                // and 1.
                _raceChapterId.Text = "menu.CHAPTER_NAME".LocString(_chapter.campaign.ChaptersList.IndexOf(_chapter) + 1, _race.Index + 1);
            }
            else _raceChapterId.Text = "menu.TRIAL_RACE_NAME".LocString(_race.Index + 1);

            _raceNameBG = new NineSliceSprite("Menus/assets/png/" +
                                              speed_control.flagTarget_bg,
                800 + safeArea.Left,
                100, 0, 50, 0, 50);
            _raceNameBG.X = -50 - safeArea.Left;
            _raceNameBG.Y = 70;
            _container.AddChild(_raceNameBG);

            _raceName = CreateText(_race.Track.TrackName.LocString(), 700, 100, 60, 0x3A3532);
            _raceName.X = 50;
            _raceName.Y = 70;
            _container.AddChild(_raceName);

            _raceTypeBG = new NineSliceSprite("Menus/assets/png/" +
                                              speed_control.speed_bg,
                1000 + safeArea.Left,
                250, 0, 50, 0, 50);
            _raceTypeBG.X = -50 - safeArea.Left;
            _raceTypeBG.Y = 210;
            _container.AddChild(_raceTypeBG);

            // A race with no trophy conditions, or with the "Practice" id, gets the tutorial icon;
            // the rest get the icon for their racing mode.
            var raceIcon = "";
            if (_race.ListTrophyConditions != null &&
                _race.ListTrophyConditions.Id != "Practice")
            {
                raceIcon = MenuUtils.GetRaceIcon(_race.RacingMode);
            }
            else
                raceIcon = "Menus/assets/png/" + racing.icon_tutorialrace;

            _flags = new BitmapBase(raceIcon, false, 50, 50);
            // Drift icons are fitted to a width of 120 and other icons to a height of 110. Copying
            // one scale axis to the other keeps the icon's aspect ratio, and the Y offsets of 40
            // and 20 centre each icon in the 250-high band.
            if (_race.RacingMode == RacingProgression.RacingMode.Drift)
            {
                _flags.Width = 120;
                _flags.ScaleY = _flags.ScaleX;
                _flags.Y = _raceTypeBG.Y + 40;
            }
            else
            {
                _flags.Height = 110;
                _flags.ScaleX = _flags.ScaleY;
                _flags.Y = _raceTypeBG.Y + 20;
            }
            _flags.X = 35;
            _container.AddChild(_flags);

            // Takes the first table row for this racing mode that is not the practice row. If
            // there is none, ctpt is null and both texts built from it are null.
            var ctpt = TrophyConditionPerTypes.Table.Where(tcpt =>
            tcpt.RaceType == _race.RacingMode &&
            tcpt.Id != "Practice").FirstOrDefault();
            _typeName = CreateText(ctpt?.TypeName?.LocString(), 600, 150, 60, 0xeaecf6);
            _typeName.X = 230;
            _typeName.Y = 210;
            _container.AddChild(_typeName);

            // The "Practice" and "Boss" ids replace the table's type name after the text is
            // created; any other id keeps the table text.
            if (_race.ListTrophyConditions != null && _race.ListTrophyConditions.Id == "Practice")
            {
                _typeName.Text = "menu.PRACTICE".LocString();
            }
            if (_race.ListTrophyConditions != null && _race.ListTrophyConditions.Id == "Boss")
            {
                _typeName.Text = "menu.BOSS".LocString();
            }

            _descriptionBG = new NineSliceSprite("Menus/assets/png/" +
                                                 speed_control.flagTarget_bg,
                880 + safeArea.Left,
                70, 0, 50, 0, 50);
            // The size set here overrides the one passed to the constructor, so this band ends up
            // 800 by 70 whatever the safe area is.
            _descriptionBG.Size = new Vector2(800, 70);
            _descriptionBG.X = -50 - safeArea.Left;
            _descriptionBG.Y = 350;
            _container.AddChild(_descriptionBG);

            _typeDescription = CreateText(ctpt?.TypeDescription?.LocString(),
                700, 70, 45, 0x3A3532);
            _typeDescription.X = 50;
            _typeDescription.Y = 350;
            _container.AddChild(_typeDescription);

            // Same overrides as for the type name, applied to the description.
            if (_race.ListTrophyConditions != null && _race.ListTrophyConditions.Id == "Practice")
            {
                _typeDescription.Text = "menu.PRACTICE_DESC".LocString();
            }
            else if (_race.ListTrophyConditions != null && _race.ListTrophyConditions.Id == "Boss")
            {
                _typeDescription.Text = "menu.BOSS_DESC".LocString();
            }
        }

        /// <summary>
        /// Shared factory for the single-line labels: left-aligned, vertically centred in the given
        /// box and excluded from mouse hits. X is set to 0, so callers position each label after it
        /// is made.
        /// </summary>
        private TextBase CreateText(string text, float width, float height, int fontSize, uint color)
        {
            var textSprite = new TextBase();

            textSprite.Width = width;
            textSprite.Height = height;
            textSprite.X = 0;
            textSprite.FontSize = fontSize;

            textSprite.FontName = "rajdhani_semibold";
            textSprite.TextColor = color;

            textSprite.Text = text;
            textSprite.Align = TextFormatAlign.Left;
            textSprite.VAlign = TextFormatVAlign.Middle;
            textSprite.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            textSprite.MouseEnabled = false;
            return textSprite;
        }
    }

    /// <summary>
    /// Badge that draws a class letter centred over a background image; the letter's font is fixed
    /// and its colour is white.
    /// </summary>
    public class RaceClassDisplay : ContainerControl
    {
        private TextBase _classLetter;
        private BitmapBase _classBg;
        private float _width;
        private float _height;
        private int _fontSize;
        private string _letter;

        /// <summary>
        /// Width and Height both rebuild AnchorBounds and resize the background and the letter
        /// through ResizeElements.
        /// </summary>
        public float Width
        {
            get { return _width; }
            set
            {
                _width = value;
                ResizeElements();
            }
        }
        public float Height
        {
            get { return _height; }
            set
            {
                _height = value;
                ResizeElements();
            }
        }
        /// <summary>
        /// Only the letter's font size changes; the box size stays the same.
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                _fontSize = value;
                _classLetter.FontSize = _fontSize;
            }
        }

        /// <summary>
        /// The setter stores the value and then displays it. A direct call to SetClass changes the
        /// text but not _letter, so the getter returns the last value set through this property.
        /// </summary>
        public string Letter
        {
            get { return _letter; }
            set
            {
                _letter = value;
                SetClass(_letter);
            }
        }

        /// <summary>
        /// Defaults are 150 by 100 with font size 70. Init must run in the constructor, because
        /// every setter touches _classBg or _classLetter.
        /// </summary>
        public RaceClassDisplay()
        {
            _width = 150;
            _height = 100;
            _fontSize = 70;
            Init();
        }
        public RaceClassDisplay(float width , float height, int fontSize = 35)
        {
            _width = width;
            _height = height;
            _fontSize = fontSize;
            Init();
        }

        /// <summary>
        /// Sizes both children from AnchorBounds so the background and the letter's text box always
        /// share the same rectangle.
        /// </summary>
        void ResizeElements()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);
            _classBg.Width = AnchorBounds.Width;
            _classBg.Height = AnchorBounds.Height;
            _classLetter.Width = AnchorBounds.Width;
            _classLetter.Height = AnchorBounds.Height;
        }
        public void SetClass(string letter)
        {
            _classLetter.Text = letter;
        }

        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0,_width,_height);

            _classBg = new BitmapBase();
            _classBg.Img = "Menus/assets/png/" + racing.bg_car_class;
            _classBg.Width = AnchorBounds.Width;
            _classBg.Height = AnchorBounds.Height;
            AddChild(_classBg);

            _classLetter = new TextBase();
            _classLetter.Name = "_classLetter";
            _classLetter.FontSize = _fontSize;
            _classLetter.Width = AnchorBounds.Width;
            _classLetter.Height = AnchorBounds.Height;

            _classLetter.FontName = "Raleway_SemiBoldItalic";
            _classLetter.TextColor = 0xffffff;
            _classLetter.Align = TextFormatAlign.Center;
            _classLetter.VAlign = TextFormatVAlign.Middle;
            _classLetter.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            _classLetter.MouseEnabled = false;
            // Lifts the letter 4 units above the centred position.
            _classLetter.Y = -4;
            AddChild(_classLetter);
        }
    }
}
