/*
 * A square tile showing one race's mode icon, a row of three trophy markers, an optional blue
 * highlight and a lock icon. Init builds the layers in drawing order: dimmed background, tinted
 * overlay, race icon, lock icon, then the trophy row. SetContent fills the tile from progress and
 * race data, and SetEmpty blanks it. SetBlueState only turns the overlay on, so a later SetContent
 * or SetEmpty clears it again. No method here changes the lock icon's visibility; it is reachable
 * through LockedIco.
 */
using System.Collections.Generic;

using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using Game.Data;

using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;

using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;

using UserInterface.Controls;
using UserInterface.Utilities;

using UserInterface.Assets;

using Ixtarex.Aspects;

namespace UserInterface.Menus.Racing.TrialsMenu.Component
{
    public class SmallRaceSquare : ContainerControl
    {
        #region PRIVATE MEMBERS
        BitmapBase _bgBlue;
        BitmapBase _bg;
        BitmapBase _lockedIco;
        BitmapBase _raceIco;

        float _width;
        float _height;

        ContainerControl _trophyContainer;
        /// <summary>
        /// Holds only the "on" icons; SetContent maps index 0 to bronze, 1 to silver and 2 to gold.
        /// </summary>
        List<BitmapBase> _trophyList;
        #endregion

        #region PUBLIC MEMBERS
        /// <summary>
        /// True only when the trophy count is exactly 3; null progress leaves it false.
        /// </summary>
        public bool IsCompleted { get; private set; }
        public BitmapBase LockedIco { get => _lockedIco; }
        #endregion

        #region CONSTRUCTOR
        public SmallRaceSquare(float width, float height)
        {
            _width = width;
            _height = height;
            Init();
        }
        #endregion

        #region PUBLIC METHODS
        /// <summary>
        /// Shows the overlay without hiding any other layer.
        /// </summary>
        public void SetBlueState()
        {
            _bgBlue.Visible = true;
        }
        public void SetEmpty()
        {
            _bgBlue.Visible = false;
            _trophyContainer.Visible = false;
            _raceIco.Visible = false;
        }
        /// <summary>
        /// Sizes the icon to the tile height minus 30 and scales its width by the same factor. It
        /// is centred horizontally, 5 from the top. On a 100-high tile the icon is 70 high.
        /// </summary>
        public void SetContent(RaceProg raceProg, Race raceData)
        {
            _trophyContainer.Visible = false;
            _bgBlue.Visible = false;
            _raceIco.Visible = true;

            _raceIco.Img = MenuUtils.GetRaceIcon(raceData.RacingMode);
            _raceIco.Height = AnchorBounds.Height - 30;
            _raceIco.ScaleX = _raceIco.ScaleY;
            _raceIco.X = AnchorBounds.Width * .5f - _raceIco.Width * .5f;
            _raceIco.Y = 5;

            // A null progress record counts as zero trophies.
            int trophies = raceProg == null ? 0 : raceProg.trophiesCnt;
            IsCompleted = trophies == 3;

            // Both branches show the trophy row. With no progress all three "on" icons are hidden,
            // leaving only the "off" markers visible.
            if (raceProg != null)
            {
                _trophyContainer.Visible = true;
                _trophyList[0].Visible = raceProg.HasBronze;
                _trophyList[1].Visible = raceProg.HasSilver;
                _trophyList[2].Visible = raceProg.HasGold;
            }
            else
            {
                _trophyContainer.Visible = true;
                _trophyList[0].Visible = false;
                _trophyList[1].Visible = false;
                _trophyList[2].Visible = false;
            }
        }
        #endregion

        #region PRIVATE METHODS
        private void Init()
        {
            AnchorBounds = new Rectangle(0, 0, _width, _height);

            // The base square is 1 smaller than the tile at 70% opacity. The blue square below is
            // 1 larger and added later, so it draws over it when shown.
            _bg = new BitmapBase(common.square_empty_race, false, 50, 50);
            _bg.Width = AnchorBounds.Width - 1;
            _bg.Height = AnchorBounds.Height - 1;
            _bg.Alpha = .7f;
            AddChild(_bg);

            _bgBlue = new BitmapBase(common.square_empty_race, false, 50, 50);
            _bgBlue.Width = AnchorBounds.Width + 1;
            _bgBlue.Height = AnchorBounds.Height + 1;
            AddChild(_bgBlue);
            // Tinted to a solid blue and hidden until SetBlueState.
            Colorize.Tint(_bgBlue, 0x4CDCFFu, 1);
            _bgBlue.Visible = false;

            _raceIco = new BitmapBase();
            AddChild(_raceIco);

            _lockedIco = new BitmapBase();
            _lockedIco.Img = "Menus/assets/png/" + common.icon_lock;
            // 60 narrower than the tile with its aspect ratio kept. Y is computed after scaling,
            // so Height already reflects the new size and the icon sits centred on both axes.
            _lockedIco.Width = AnchorBounds.Width - 60;
            _lockedIco.ScaleY = _lockedIco.ScaleX;
            _lockedIco.X = AnchorBounds.Width * .5f - _lockedIco.Width * .5f;
            _lockedIco.Visible = false;
            _lockedIco.Y = AnchorBounds.Height * .5f - _lockedIco.Height * .5f;
            AddChild(_lockedIco);

            CreateTrophyContainer();
        }
        private void CreateTrophyContainer()
        {
            _trophyContainer = new ContainerControl();
            // A 55 by 9 strip, centred and 10 above the tile's bottom. Three 9-wide cells with two
            // 10 gaps take 3 × 9 + 2 × 10 = 47, which fits inside 55.
            _trophyContainer.AnchorBounds = new Rectangle(0, 0, 55, 9);
            AddChild(_trophyContainer);
            _trophyContainer.X = AnchorBounds.Width * .5f - _trophyContainer.AnchorBounds.Width * .5f;
            _trophyContainer.Y = AnchorBounds.Height - _trophyContainer.AnchorBounds.Height - 10;

            HorizontalLayout layout = new HorizontalLayout();
            layout.HSpacing = 10;
            layout.HAnchor = HorizontalAnchor.Center;
            layout.VAnchor = VerticalAnchor.Center;

            _trophyList = new List<BitmapBase>();

            // Each 9 by 9 cell stacks the "on" icon over the "off" icon, both centred. The "on"
            // icon starts hidden until SetContent reveals earned trophies.
            for (int i = 0; i < 3; i++)
            {
                ContainerControl cc = new ContainerControl();
                cc.AnchorBounds = new Rectangle(0, 0, 9, 9);

                BitmapBase ico_off = new BitmapBase();
                ico_off.Img = "Menus/assets/png/" + racing.trophycollect_off;
                ico_off.X = cc.AnchorBounds.Width * .5f - ico_off.Width * .5f;
                ico_off.Y = cc.AnchorBounds.Height * .5f - ico_off.Height * .5f;
                cc.AddChild(ico_off);

                BitmapBase ico_on = new BitmapBase();
                ico_on.Img = "Menus/assets/png/" + racing.trophycollect_on;
                _trophyList.Add(ico_on);
                ico_on.X = cc.AnchorBounds.Width * .5f - ico_on.Width * .5f;
                ico_on.Y = cc.AnchorBounds.Height * .5f - ico_on.Height * .5f;
                ico_on.Visible = false;
                cc.AddChild(ico_on);

                _trophyContainer.AddChild(cc);
            }

            // The layout is given the container only after all three cells have been added to it.
            layout.Container = _trophyContainer;
        }
        #endregion
    }
}
