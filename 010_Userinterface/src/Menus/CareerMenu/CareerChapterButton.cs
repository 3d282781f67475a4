/*
 * Builds a 245 by 155 chapter tile out of stacked bitmaps, a label, a trophy-count widget and lock
 * icons, all created once in the constructor. SetContent then switches which of them are visible
 * by comparing the trophies a chapter requires with the count from the racing progression, and
 * stores the result in _locked. Select and Unselect only swap backgrounds, and Unselect reads
 * _locked, so SetContent should run before Unselect for the background to match the tile's state.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using UserInterface.Widgets;

namespace UserInterface.Menus.CareerMenu
{
    class CareerChapterButton : ContainerControl
    {
        //  --------------------------------------------------------------------
        //  Fields
        //  --------------------------------------------------------------------
        private bool _locked = false;

        private ContainerControl _mainContent;

        private ContainerControl _bgContainer;
        private BitmapBase _bg;
        private BitmapBase _bgLocked;
        private BitmapBase _bgSelected;

        private TextBase _lockStateChapterLabel;

        private ContainerControl _lockedContainer;
        private BitmapBase _completeCheckmark;
        private BitmapBase _lockedIco;
        private BitmapBase _unlockedIco;
        private TextWithIcon _amountTrophies;
        //  --------------------------------------------------------------------

        public bool Locked => _locked;

        #region Constructor

        public CareerChapterButton()
        {
            Init();
            // With MouseChildren off, the child bitmaps and texts take no mouse events of their
            // own, so the tile receives them as one control.
            MouseChildren = false;
        }

        private void Init()
        {
            // All sizes and positions below are derived from this 245 by 155 box, so changing it
            // moves and rescales every child.
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 245, 155);
            _mainContent = new ContainerControl();
            AddChild(_mainContent);

            CreateBGContainer();
            CreateLockedContainer();
        }

        private void CreateBGContainer()
        {
            _bgContainer = new ContainerControl();
            // Shifting the container 10 down places its children 10 lower than the checkmark and
            // icons, which are added straight to _mainContent.
            _bgContainer.Y = 10;
            _mainContent.AddChild(_bgContainer);

            _bg = new BitmapBase("Menus/assets/png/" + Assets.racing.chapter_locked);
            _bg.Visible = true;
            _bg.Height = 128;
            _bg.Width = AnchorBounds.Width;
            // Bottom-aligns the background: 155 - 128 = 27. X works out to 0 because the width
            // equals the box width.
            _bg.Y = AnchorBounds.Height - _bg.Height;
            _bg.X = (AnchorBounds.Width - _bg.Width) / 2;
            _bgContainer.AddChild(_bg);

            // _bgLocked loads the chapter_unlocked asset and _bg the chapter_locked one, and
            // SetContent and Unselect choose between them from _locked.
            _bgLocked = new BitmapBase("Menus/assets/png/" + Assets.racing.chapter_unlocked);
            _bgLocked.Visible = false;
            _bgLocked.Height = 128;
            _bgLocked.Width = AnchorBounds.Width;
            _bgLocked.Y = AnchorBounds.Height - _bg.Height;
            _bgLocked.X = (AnchorBounds.Width - _bgLocked.Width) / 2;
            _bgContainer.AddChild(_bgLocked);

            _bgSelected = new BitmapBase("Menus/assets/png/" + Assets.racing.chapter_selected);
            _bgSelected.Height = 128;
            _bgSelected.Width = AnchorBounds.Width;
            _bgSelected.Y = AnchorBounds.Height - _bgSelected.Height;
            _bgSelected.Visible = false;
            _bgSelected.X = (AnchorBounds.Width - _bgSelected.Width) / 2;
            _bgContainer.AddChild(_bgSelected);

            _lockStateChapterLabel = new TextBase();
            _lockStateChapterLabel.Name = "_lockStateChapterLabel";
            _lockStateChapterLabel.FontSize = 40;
            _lockStateChapterLabel.Width = AnchorBounds.Width;
            // The label fills the strip above the backgrounds, since its height is _bgSelected.Y,
            // which is 27, so the centered text sits in that band.
            _lockStateChapterLabel.Height = _bgSelected.Y;
            _lockStateChapterLabel.AntiSpillType = AntiSpillType.None;
            _lockStateChapterLabel.FontName = "rajdhani_semibold";
            _lockStateChapterLabel.TextColor = 0xd9e8f2;
            _lockStateChapterLabel.Align = TextFormatAlign.CENTER;
            _lockStateChapterLabel.VAlign = TextFormatVAlign.CENTER;

            _lockStateChapterLabel.MouseEnabled = false;

            _lockStateChapterLabel.Text = "menu.CHAPTER_LOCKED".LocString();

            _bgContainer.AddChild(_lockStateChapterLabel);

            //trophies amount needed
            _amountTrophies = new TextWithIcon(
                AnchorBounds.Width * 0.5f,
                _bg.Height * 0.4f,
                "rajdhani_semibold",
                32,
                "Menus/assets/png/" + Assets.tle.img_trophy_gold,
                _bg.Width * 0.12f,
                2,
                TextFormatAlign.CENTER,
                TextFormatVAlign.Center,
                true);

            // The initial text gives the widget a size for the X placement below. SetContent
            // overwrites it when trophies are still needed.
            _amountTrophies.SetText("200", 2000);

            // Centers the widget and then moves it 20 left. Y puts its bottom on the background's
            // bottom edge, at 155 minus its height.
            _amountTrophies.X = -20 + AnchorBounds.Width * 0.5f - _amountTrophies.AnchorBounds.Width * 0.5f;
            _amountTrophies.Y = _bg.Y + _bg.Height - _amountTrophies.Height;
            _bgContainer.AddChild(_amountTrophies);

        }

        private void CreateLockedContainer()
        {
            _lockedContainer = new ContainerControl();
            _lockedContainer.AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
            _mainContent.AddChild(_lockedContainer);
            _lockedContainer.Visible = false;

            _completeCheckmark = new BitmapBase();
            _completeCheckmark.Img = "Menus/assets/png/" + Assets.common.checkmark;
            _completeCheckmark.Width = AnchorBounds.Width * 0.35f;
            // Copying ScaleX to ScaleY keeps the checkmark's aspect ratio after its width is set
            // to 245 * 0.35 = 85.75.
            _completeCheckmark.ScaleY = _completeCheckmark.ScaleX;
            _mainContent.AddChild(_completeCheckmark);
            _completeCheckmark.X = AnchorBounds.Width * 0.5f - _completeCheckmark.Width * 0.5f;
            // 27 + 128 * 0.2 = 52.6. Because the checkmark is on _mainContent, it does not get the
            // container's 10 offset. Both lock icons use the same Y.
            _completeCheckmark.Y = _bg.Y + _bg.Height * 0.2f;
            _completeCheckmark.Visible = true;


            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + Assets.common.icon_lock;
            _lockedIco.Width = AnchorBounds.Width * 0.2f;
            _lockedIco.ScaleY = _lockedIco.ScaleX;
            _lockedIco.X = AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;
            _lockedIco.Y = _bg.Y + _bg.Height * 0.2f;
            _lockedIco.Visible = true;
            _mainContent.AddChild(_lockedIco);

            _unlockedIco = new BitmapBase();
            _unlockedIco.Img = "Menus/assets/png/" + Assets.common.icon_unlock;
            _unlockedIco.Width = AnchorBounds.Width * 0.2f;
            _unlockedIco.ScaleY = _unlockedIco.ScaleX;
            _unlockedIco.X = AnchorBounds.Width * 0.5f - _lockedIco.Width * 0.5f;
            _unlockedIco.Y = _bg.Y + _bg.Height * 0.2f;
            _unlockedIco.Visible = false;
            _mainContent.AddChild(_unlockedIco);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Compares trophiesRequired with racingProgress.GetNbTrophies(). If 300 are required and
        /// 250 are owned, the first branch sets _locked false and shows the trophy count and lock
        /// icon. If the requirement is equal or lower, _locked becomes true, the checkmark shows,
        /// and the unlocked icon and label drop to half alpha.
        /// </summary>
        public void SetContent(RaceChapter chapter, Race race, RacingProgression racingProgress, int trophiesRequired)
        {
            if (trophiesRequired > racingProgress.GetNbTrophies())
            {
                _locked = false;
                _amountTrophies.Visible = true;
                _amountTrophies.SetText(trophiesRequired.ToString(), 2000);
                _completeCheckmark.Visible = false;
                _bg.Visible = true;
                _bgLocked.Visible = false;
                _unlockedIco.Visible = false;
                _lockedIco.Visible = true;
                _lockStateChapterLabel.Text = "menu.CHAPTER_LOCKED".LocString();
                _lockStateChapterLabel.Alpha = _lockedIco.Alpha = _unlockedIco.Alpha = 1f;
            }
            else
            {
                _locked = true;
                _amountTrophies.Visible = false;
                _completeCheckmark.Visible = true;
                _bg.Visible = false;
                _bgLocked.Visible = true;
                _lockStateChapterLabel.Text = "menu.CHAPTER_UNLOCKED".LocString();
                _lockStateChapterLabel.Alpha = _lockedIco.Alpha = _unlockedIco.Alpha = 0.5f;
                _unlockedIco.Visible = true;
                _lockedIco.Visible = false;
            }

            // The label is as wide as the box, so X comes to 18 + 122.5 - 122.5 = 18.
            _lockStateChapterLabel.X = 18 + AnchorBounds.Width * 0.5f - _lockStateChapterLabel.Width * 0.5f;
        }

        /// <summary>
        /// Hides both state backgrounds whatever _locked holds, and only Unselect brings them back.
        /// </summary>
        public void Select()
        {
            _bgSelected.Visible = true;
            _bg.Visible = false;
            _bgLocked.Visible = false;
        }

        public void Unselect()
        {
            _bgSelected.Visible = false;
            // Restores the background SetContent chose: _bgLocked when Locked is true, _bg
            // otherwise.
            _bg.Visible = !Locked;
            _bgLocked.Visible = Locked;
        }
        #endregion
    }
}
