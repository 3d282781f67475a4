/*
 * Builds and updates one tile of a career race list: a skewed background panel, a level number
 * with a race-type icon (or a boss portrait instead), a column of three trophy icons, a fanned
 * stack of three blueprint cards, a hidden completion checkmark and a hidden lock-requirement row.
 * The constructor lays out every child once, at fixed sizes inside a 415 by 225 box, and later
 * calls only swap images, text and visibility. Callers pass a Race to SetContent before
 * SetLockStatus, because the lock texts read the stored race. SetRaceProgress and SetBluePrint
 * then show earned trophies and reward cards. The IFastAccess region maps member names to integer
 * tokens so fields and properties can be read and written by token, and names not declared here
 * are passed on to ContainerControl.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay;
using Game.Utils;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Config;
using UserInterface.Utilities;

namespace UserInterface.Menus.CareerMenu
{

	/// <summary>
	/// Each instance is either a regular race tile or a boss tile, chosen at construction. The two
	/// differ in background width and in what fills _conditionContainer. SetContent and
	/// SetLockStatus skip the level label and race icon on boss tiles, because those controls are
	/// never created there.
	/// </summary>
	public class CareerRaceButtonV2 : ContainerControl, IFastAccess
	{
        /// <summary>
        /// Copied from Race.Index in SetContent; the level label shows it one-based.
        /// </summary>
        int _index;
        /// <summary>
        /// SetLockStatus sets it through Locked from the lock reason; fast access token 2 writes it
        /// directly.
        /// </summary>
        bool _locked;
        bool _selected;

        ContainerControl _mainContent;

        ContainerControl _bgContainer;
        BitmapBase _bg;
        BitmapBase _bgLocked;
        BitmapBase _bgSelected;

        ContainerControl _completedContainer;
        BitmapBase _completeCheckmark;

        BitmapBase _lockedIco;

        ContainerControl _trophyContainer;
        ContainerControl _trophyCompletedContainer;
        List<BitmapBase> _trophyList;
        List<BitmapBase> _trophyCompletedList;
        TextBase _levelLabel;
        const float _trophySpacing = -20.0f;

        /// <summary>
        /// Created by either CreateBossContainer (130 wide, holding the boss portrait) or
        /// CreateConditionContainer (90 wide, holding the level number and race icon). The trophy
        /// column and the completed area take their position or width from whichever one exists, so
        /// it has to be built before them.
        /// </summary>
        ContainerControl _conditionContainer;
        TextBase _lockedConditionlabel;
        BitmapBase _lockedConditionIco;
        BitmapBase _raceTypeIco;

        /// <summary>
        /// Set by SetContent. SetLockStatus dereferences it for the car and car-class requirement
        /// texts, so SetContent must run first.
        /// </summary>
        Race _data;
        ContainerControl _bluePrintContainer;
        BitmapBase _bluePrintBG;
        BitmapBase _blueprintIco;
        TextBase _blueprintAmountLabel;

        BitmapBase _trophy1;
        BitmapBase _trophy2;
        BitmapBase _trophy3;
        BigBlueprint _blueprint1;
        BigBlueprint _blueprint2;
        BigBlueprint _blueprint3;

        /// <summary>
        /// Fixed by the constructor argument; Init, SetContent and SetLockStatus branch on it.
        /// </summary>
        bool _isBoss;
        BitmapBase _bossImg;
        ContainerControl _lockedConditionContainer;

        /// <summary>
        /// Built on the first token lookup and shared by all instances. It maps each member name of
        /// this class to a token from 1 to 38.
        /// </summary>
        static Dictionary<FastTokenKey, int> __FastAccessMap;

        public int Index { get { return _index; } }

        public bool Locked { get { return _locked; } set { _locked = value; } }

        /// <summary>
        /// Selected only stores the flag; nothing in this class changes the tile's look from it.
        /// </summary>
        public bool Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
            }
        }

        /// <summary>
        /// Null until SetContent has been called.
        /// </summary>
        public Race Data => _data;

        /// <summary>
        /// The layout for the chosen variant is built right here, so the boss choice has to be
        /// known at construction.
        /// </summary>
        public CareerRaceButtonV2(bool isBoss = false)
        {
            // With MouseChildren off, pointer input targets the tile as a whole rather than its
            // icons and labels.
            MouseChildren = false;
            _isBoss = isBoss;
            Init();
        }

        private void Init()
        {
            // The outer box is 415 by 225 and _mainContent copies it. Every child is placed in
            // these coordinates, and the lock-requirement row sits at Y 225, just below this box.
            AnchorBounds = new Rectangle(0, 0, 415, 225);

            _mainContent = new ContainerControl();
            _mainContent.AnchorBounds = AnchorBounds;
            AddChild(_mainContent);

            // The order matters. The background comes first because the condition, completed,
            // trophy and lock-requirement containers all take their X, Y or width from
            // _bgContainer. The completed and trophy containers also read _conditionContainer,
            // which one of the two branches here creates.
            CreateBGContainer();
            if (_isBoss)
            {
                CreateBossContainer();
            }
            else
            {
                CreateConditionContainer();
            }
            CreateCompletedContainer();
            CreateTrophyContainer();
            CreateBluePrintContainer();
            CreateLockedConditionContainer();
        }

        private void CreateBGContainer()
        {
            _bgContainer = new ContainerControl();
            // Boss tiles get a 315-wide panel and regular tiles a 275-wide one; both are 175 high.
            _bgContainer.AnchorBounds = _isBoss ? new Rectangle(0, 0, 315, 175) : new Rectangle(0, 0, 275, 175);
            _bgContainer.X = 50;
            // Bottom-aligns the panel: 225 - 175 = 50. The strip above it is covered only by the
            // blueprint stack, whose container starts at Y 15.
            _bgContainer.Y = _mainContent.AnchorBounds.Height - _bgContainer.AnchorBounds.Height;
            _mainContent.AddChild(_bgContainer);

            SkewedMask bgMask = new SkewedMask(_bgContainer.AnchorBounds.Width, _bgContainer.AnchorBounds.Height, 35, true, 0x08E7FFu, false, 4, 0x193C71u);
            _bgContainer.AddChild(bgMask);
        }

        private void CreateBossContainer()
        {
            _conditionContainer = new ContainerControl();
            _conditionContainer.AnchorBounds = new Rectangle(0, 0, 130, 175);
            _mainContent.AddChild(_conditionContainer);
            // Right-aligns the boss area inside the panel: 50 + 315 - 130 = 235.
            _conditionContainer.X = _bgContainer.X + _bgContainer.AnchorBounds.Width - _conditionContainer.AnchorBounds.Width;
            _conditionContainer.Y = _bgContainer.Y;

            _bossImg = new BitmapBase();
            _bossImg.Img = "Menus/assets/png/" + tutorial.menuchar_earl_vacation;
            // Fits the portrait to the full 175 height, then copies the vertical scale to the
            // horizontal one so the image keeps its aspect ratio. X then centers the scaled width
            // in the 130-wide area.
            _bossImg.Height = _conditionContainer.AnchorBounds.Height;
            _bossImg.ScaleX = _bossImg.ScaleY;
            _bossImg.X = _conditionContainer.AnchorBounds.Width * 0.5f - _bossImg.Width * 0.5f;
            _conditionContainer.AddChild(_bossImg);
        }

        private void CreateBluePrintContainer()
        {
            _bluePrintContainer = new ContainerControl();
            // The 210 by 190 container sits at X 0 and Y = 225 - 190 - 20 = 15. It overlaps the
            // left part of the panel, which starts at X 50.
            _bluePrintContainer.AnchorBounds = new Rectangle(0, 0, 210, 190);
            _bluePrintContainer.Y = _mainContent.AnchorBounds.Height - _bluePrintContainer.AnchorBounds.Height - 20;
            _mainContent.AddChild(_bluePrintContainer);

            // Three identical 180-high cards, each kept to its aspect ratio. Card 1 touches the
            // container's bottom-right corner, card 2 is shifted 10 left and up, and card 3 is
            // shifted 20, which fans out the stack. SetBluePrint hides cards from this stack.
            _blueprint1 = new BigBlueprint();
            _blueprint1.Height = 180;
            _blueprint1.ScaleX = _blueprint1.ScaleY;
            _bluePrintContainer.AddChild(_blueprint1);
            _blueprint1.X = _bluePrintContainer.AnchorBounds.Width - _blueprint1.Width;
            _blueprint1.Y = _bluePrintContainer.AnchorBounds.Height - _blueprint1.Height;

            _blueprint2 = new BigBlueprint();
            _blueprint2.Height = 180;
            _blueprint2.ScaleX = _blueprint2.ScaleY;
            _bluePrintContainer.AddChild(_blueprint2);
            _blueprint2.X = _bluePrintContainer.AnchorBounds.Width - _blueprint2.Width - 10;
            _blueprint2.Y = _bluePrintContainer.AnchorBounds.Height - _blueprint2.Height - 10;

            _blueprint3 = new BigBlueprint();
            _blueprint3.Height = 180;
            _blueprint3.ScaleX = _blueprint3.ScaleY;
            _bluePrintContainer.AddChild(_blueprint3);
            _blueprint3.X = _bluePrintContainer.AnchorBounds.Width - _blueprint3.Width - 20;
            _blueprint3.Y = _bluePrintContainer.AnchorBounds.Height - _blueprint3.Height - 20;
        }

        private void CreateConditionContainer()
        {
            _conditionContainer = new ContainerControl();
            _conditionContainer.AnchorBounds = new Rectangle(0, 0, 90, 175);
            _mainContent.AddChild(_conditionContainer);
            // As in the boss branch, the area is right-aligned inside the panel: 50 + 275 - 90 =
            // 235.
            _conditionContainer.X = _bgContainer.X + _bgContainer.AnchorBounds.Width - _conditionContainer.AnchorBounds.Width;
            _conditionContainer.Y = _bgContainer.Y;

            // The level number fills the upper half of the 90 by 175 area and is bottom-aligned,
            // so it sits just above the race icon. SetContent overwrites its text on regular
            // tiles.
            _levelLabel = new TextBase
            {
                Name = "_levelLabel",
                FontSize = 70,
                Width = _conditionContainer.AnchorBounds.Width,
                Height = _conditionContainer.AnchorBounds.Height / 2,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xB8F1FFu,
                Filters = TextColors.LightBlueShadow,
                Align = TextFormatAlign.CENTER,
                VAlign = TextFormatVAlign.BOTTOM,
                MouseEnabled = false,
                Text = "7"
            };
            _conditionContainer.AddChild(_levelLabel);


            // Starts with the lock image at 60% of the area width (54 pixels). SetRaceType and
            // SetLockStatus later replace the image and redo the same sizing steps.
            _raceTypeIco = new BitmapBase();
            _raceTypeIco.Img = "Menus/assets/png/" + common.icon_lock;
            _raceTypeIco.Width = _conditionContainer.AnchorBounds.Width * 0.6f;
            _raceTypeIco.ScaleY = _raceTypeIco.ScaleX;
            // Centers the icon horizontally, then moves it 10 pixels left.
            _raceTypeIco.X = _conditionContainer.AnchorBounds.Width * 0.5f - _raceTypeIco.Width * 0.5f - 10;
            // Centers the icon in the lower half: H/2 + H/4 - iconHeight/2, which puts its middle
            // at about 131 of 175.
            _raceTypeIco.Y = (_conditionContainer.AnchorBounds.Height / 2) + (_conditionContainer.AnchorBounds.Height / 2) * 0.5f - _raceTypeIco.Height * 0.5f;
            _conditionContainer.AddChild(_raceTypeIco);
        }

        
        private void CreateTrophyContainer()
        {
            _trophyContainer = new ContainerControl();
            // The 70 by 175 column starts right after the condition area. That is 235 + 90 = 325
            // on regular tiles and 235 + 130 = 365 on boss tiles, which in both variants is
            // exactly the panel's right edge.
            _trophyContainer.AnchorBounds = new Rectangle(0, 0, 70, 175);
            _trophyContainer.X = _conditionContainer.X + _conditionContainer.AnchorBounds.Width ;
            _trophyContainer.Y = _conditionContainer.Y;
            _mainContent.AddChild(_trophyContainer);
            var trophyBG = new SkewedMask(_trophyContainer.AnchorBounds.Width, _trophyContainer.AnchorBounds.Height, 35, false, 0x7F7F7Fu, false, 0, 0x7F7F7Fu);
            // The column's own background is drawn at 30% alpha.
            trophyBG.Alpha = 0.3f;
            _trophyContainer.AddChild(trophyBG);

            // Each trophy is sized to a third of the column minus 20 (about 38 pixels high, aspect
            // kept) and centered vertically in its own third. The horizontal nudges of +30, +20
            // and +10 step the icons left from top to bottom.
            _trophy1 = new BitmapBase();
            _trophy1.Img = "Menus/assets/png/" + currencies.icon_trophy;
            _trophy1.Height = _trophyContainer.AnchorBounds.Height / 3 - 20;
            _trophy1.ScaleX = _trophy1.ScaleY;
            _trophy1.X = _trophyContainer.AnchorBounds.Width * 0.5f - _trophy1.Width * 0.5f +30;
            _trophy1.Y = _trophyContainer.AnchorBounds.Height / 3 * 0.5f - _trophy1.Height * 0.5f;
            _trophyContainer.AddChild(_trophy1);

            _trophy2 = new BitmapBase();
            _trophy2.Img = "Menus/assets/png/" + currencies.icon_trophy;
            _trophy2.Height = _trophyContainer.AnchorBounds.Height / 3 - 20;
            _trophy2.ScaleX = _trophy2.ScaleY;
            _trophy2.X = _trophyContainer.AnchorBounds.Width * 0.5f - _trophy2.Width * 0.5f +20;
            _trophy2.Y = _trophyContainer.AnchorBounds.Height / 3 + (_trophyContainer.AnchorBounds.Height / 3 * 0.5f - _trophy2.Height * 0.5f);
            _trophyContainer.AddChild(_trophy2);

            _trophy3 = new BitmapBase();
            _trophy3.Img = "Menus/assets/png/" + currencies.icon_trophy;
            _trophy3.Height = _trophyContainer.AnchorBounds.Height / 3 - 20;
            _trophy3.ScaleX = _trophy3.ScaleY;
            _trophy3.X = _trophyContainer.AnchorBounds.Width * 0.5f - _trophy3.Width * 0.5f + 10;
            _trophy3.Y = _trophyContainer.AnchorBounds.Height / 3 *2 + (_trophyContainer.AnchorBounds.Height / 3 * 0.5f - _trophy3.Height * 0.5f);
            _trophyContainer.AddChild(_trophy3);
        }


        private void CreateCompletedContainer()
        {
            _completedContainer = new ContainerControl();
            // Covers the part of the panel to the left of the condition area. The width is 275 -
            // 90 = 185 on regular tiles and 315 - 130 = 185 on boss tiles, so both variants get
            // the same area.
            _completedContainer.AnchorBounds = new Rectangle(0, 0, _bgContainer.AnchorBounds.Width - _conditionContainer.AnchorBounds.Width, _bgContainer.AnchorBounds.Height);
            _completedContainer.X = _bgContainer.X;
            _completedContainer.Y = _bgContainer.Y;
            _mainContent.AddChild(_completedContainer);

            _completeCheckmark = new BitmapBase();
            _completeCheckmark.Img = "Menus/assets/png/" + common.checkmark;
            // The checkmark is 90% of that width (166.5 pixels) with its aspect kept and is
            // centered in the area. It starts hidden, and only SetRaceProgress shows it.
            _completeCheckmark.Width = _completedContainer.AnchorBounds.Width * 0.9f;
            _completeCheckmark.ScaleY = _completeCheckmark.ScaleX;
            _completedContainer.AddChild(_completeCheckmark);
            _completeCheckmark.X = _completedContainer.AnchorBounds.Width * 0.5f - _completeCheckmark.Width * 0.5f;
            _completeCheckmark.Y = _completedContainer.AnchorBounds.Height * 0.5f - _completeCheckmark.Height * 0.5f;
            _completeCheckmark.Visible = false;
        }

        private void CreateLockedConditionContainer()
        {
            _lockedConditionContainer = new ContainerControl();
            // The row is as wide as the panel and 45 high. It is placed at Y 225, the bottom edge
            // of the tile's box, so it shows beneath the tile. It stays hidden until SetLockStatus
            // has a requirement to print.
            _lockedConditionContainer.AnchorBounds = new Rectangle(0, 0, _bgContainer.AnchorBounds.Width, 45);
            _lockedConditionContainer.X = _bgContainer.X;
            _lockedConditionContainer.Y = AnchorBounds.Height;
            _lockedConditionContainer.Visible = false;
            _mainContent.AddChild(_lockedConditionContainer);

            _lockedConditionlabel = new TextBase
            {
                Name = "_lockedConditionlabel",
                FontSize = 30,
                Width = _lockedConditionContainer.AnchorBounds.Width,
                Height = _lockedConditionContainer.AnchorBounds.Height,
                FontName = "rajdhani_semibold",
                TextColor = (uint)0xFC5775,
                Align = TextFormatAlign.LEFT,
                VAlign = TextFormatVAlign.BOTTOM,
                Multiline = true,
                MouseEnabled = false,
                Text = "90 000 PR"
            };
            _lockedConditionContainer.AddChild(_lockedConditionlabel);

            _lockedConditionIco = new BitmapBase();
            _lockedConditionIco.Img = "Menus/assets/png/" + common.icon_locked_red;
            // The icon is 10 taller than the row and raised by 5, so it overhangs the row by 5 at
            // the top and bottom.
            _lockedConditionIco.Height = _lockedConditionContainer.AnchorBounds.Height + 10;
            _lockedConditionIco.ScaleX = _lockedConditionIco.ScaleY;
            _lockedConditionIco.Y = -5;
            _lockedConditionContainer.AddChild(_lockedConditionIco);
            // The label starts where the icon ends. This has to follow the icon sizing, because
            // the icon's Width depends on the scale just set.
            _lockedConditionlabel.X = _lockedConditionIco.X + _lockedConditionIco.Width;

            // Centers the icon plus the text width inside the 415-wide tile: X = (415 - (iconRight
            // + TextWidth)) / 2. With an icon 60 wide and text 200 wide, X = (415 - 260) / 2 =
            // 77.5. SetLockStatus repeats this after changing the text.
            _lockedConditionContainer.X = (AnchorBounds.Width - (_lockedConditionIco.X + _lockedConditionIco.Width + _lockedConditionlabel.TextWidth)) / 2;
        }

        private void SetRaceType(RacingProgression.RacingMode type)
        {
            // MenuUtils.GetRaceIcon supplies the image path for the mode. Race icons use 70% of
            // the area width (63 pixels) rather than the lock's 60%, with the same centering rules
            // as CreateConditionContainer. Only regular tiles reach this, since boss tiles have no
            // race icon.
            _raceTypeIco.Img = MenuUtils.GetRaceIcon(type);
            _raceTypeIco.Width = _conditionContainer.AnchorBounds.Width * 0.7f;
            _raceTypeIco.ScaleY = _raceTypeIco.ScaleX;
            _raceTypeIco.X = _conditionContainer.AnchorBounds.Width * 0.5f - _raceTypeIco.Width * 0.5f - 10;
            _raceTypeIco.Y = (_conditionContainer.AnchorBounds.Height / 2) + (_conditionContainer.AnchorBounds.Height / 2) * 0.5f - _raceTypeIco.Height * 0.5f;
        }


        /// <summary>
        /// Trophies fill from the bottom. One trophy shows _trophy3, two add _trophy2, and three
        /// show all of them plus the completion checkmark. The checkmark is hidden first, so any
        /// count other than 3 clears it. A count outside 0 to 3 matches no case and leaves trophy
        /// visibility as it was.
        /// </summary>
        public void SetRaceProgress(RacingProgression.RaceProg progression)
        {
            _completeCheckmark.Visible = false;
            switch(progression.trophiesCnt)
            {
                case 0:
                    _trophy1.Visible = false;
                    _trophy2.Visible = false;
                    _trophy3.Visible = false;
                    break;
                case 1:
                    _trophy1.Visible = false;
                    _trophy2.Visible = false;
                    _trophy3.Visible = true;
                    break;
                case 2:
                    _trophy1.Visible = false;
                    _trophy2.Visible = true;
                    _trophy3.Visible = true;
                    break;
                case 3:
                    _trophy1.Visible = true;
                    _trophy2.Visible = true;
                    _trophy3.Visible = true;
                    _completeCheckmark.Visible = true; 
                    break;
            }
        }

        /// <summary>
        /// Stores the race and its index. On regular tiles the label shows the one-based number
        /// (Index 0 displays "1") and the race icon is set from the race's mode; boss tiles skip
        /// both. A null race throws NullReferenceException at _data.Index.
        /// </summary>
        public void SetContent(Race data)
        {
            _data = data;
            _index = _data.Index;

            if (! _isBoss)
            {
                _levelLabel.Text = (_index + 1).ToString();
                SetRaceType(_data.RacingMode);
            }
        }

        /// <summary>
        /// Turns a reason into two flags: hasLockedCondition (the tile is locked) and
        /// hasRequirement (there is a text for the row under the tile). None and RequiredSkillLevel
        /// leave the tile unlocked, and CarBroken and AllLivesSpent lock it with no text.
        /// MissingCar, InvalidCarClass and InsuffisantPP lock it with a text. Any reason not listed
        /// keeps the default of locked with no text.
        /// </summary>
        public void SetLockStatus(Race.EInvalidRaceReason reason, RacingProgression racingProgression)
        {
            bool hasLockedCondition = true;
            bool hasRequirement = false;
            string requirement = "";
            switch (reason)
            {
                case Race.EInvalidRaceReason.None:  
                    hasLockedCondition = false;
                    break;
                case Race.EInvalidRaceReason.MissingCar:
                    hasRequirement = true;
                    // Looks up the required car through racingProgression and shows its name
                    // upper-cased.
                    requirement = racingProgression.GetCarInfo(_data.CarIdRequired).Data.Name.ToLocalUpper();
                    break;
                case Race.EInvalidRaceReason.InvalidCarClass:
                    hasRequirement = true;
                    // The localized class label, a space, then the required class.
                    requirement = LocStringExtensions.LocString("menu.CAR_CLASS", false) + " " + _data.CarClassRequired;
                    break;
                case Race.EInvalidRaceReason.CarBroken:
                case Race.EInvalidRaceReason.AllLivesSpent:
                    break;
                case Race.EInvalidRaceReason.InsuffisantPP:
                    hasRequirement = true;
                    // The PP value followed directly by the localized unit, with no separator
                    // between them.
                    requirement = _data.PlayerCarPPRequired + LocStringExtensions.LocString("menu.PR", false);
                    break;
                case Race.EInvalidRaceReason.RequiredSkillLevel:
                    hasLockedCondition = false;
                    break;

            }

            Locked = hasLockedCondition;
            if (Locked)
            {
                // A locked tile hides its trophy column.
                _trophyContainer.Visible = false;
                if (hasRequirement)
                {
                    _lockedConditionContainer.Visible = true;
                    _lockedConditionlabel.Text = requirement;
                    // Recenters the row for the new text width, using the same formula as
                    // CreateLockedConditionContainer.
                    _lockedConditionContainer.X = (AnchorBounds.Width - (_lockedConditionIco.X + _lockedConditionIco.Width + _lockedConditionlabel.TextWidth)) / 2;

                }

                // Regular tiles swap the race icon back to the lock image at 60% width. After
                // this, the race icon only comes back through SetContent, which calls SetRaceType.
                if (!_isBoss)
                {
                    _raceTypeIco.Img = "Menus/assets/png/" + common.icon_lock;
                    _raceTypeIco.Width = _conditionContainer.AnchorBounds.Width * 0.6f;
                    _raceTypeIco.ScaleY = _raceTypeIco.ScaleX;
                    _raceTypeIco.X = _conditionContainer.AnchorBounds.Width * 0.5f - _raceTypeIco.Width * 0.5f - 10;
                    _raceTypeIco.Y = (_conditionContainer.AnchorBounds.Height / 2) + (_conditionContainer.AnchorBounds.Height / 2) * 0.5f - _raceTypeIco.Height * 0.5f;
                }


            }
            else
            {
                // An unlocked tile shows its trophies and hides the requirement row; the race icon
                // is left as it is.
                _trophyContainer.Visible = true;
                _lockedConditionContainer.Visible = false;
            }

        }


        /// <summary>
        /// All three cards show the same reward. When potentialQuantity exceeds earnedQuantity,
        /// earned 1 shows cards 1 and 2, earned 2 shows card 1, and earned 3 shows none. Any other
        /// earned value, including 0, shows all three. Otherwise every card is hidden. For example,
        /// potential 3 with earned 1 leaves two cards visible.
        /// </summary>
        public void SetBluePrint(RacingProgression.PotentialRewardForRace potentialRewardForRace)
        {
            _blueprint1.SetContent(potentialRewardForRace.reward, false);
            _blueprint2.SetContent(potentialRewardForRace.reward, false);
            _blueprint3.SetContent(potentialRewardForRace.reward, false);


            if (potentialRewardForRace.potentialQuantity > potentialRewardForRace.earnedQuantity)
            {
                switch (potentialRewardForRace.earnedQuantity)
                {
                    case 1:
                        _blueprint1.Visible = true;
                        _blueprint2.Visible = true;
                        _blueprint3.Visible = false;
                        break;
                    case 2:
                        _blueprint1.Visible = true;
                        _blueprint2.Visible = false;
                        _blueprint3.Visible = false;
                        break;
                    case 3:
                        _blueprint1.Visible = false;
                        _blueprint2.Visible = false;
                        _blueprint3.Visible = false;
                        break;
                    default:
                        _blueprint1.Visible = true;
                        _blueprint2.Visible = true;
                        _blueprint3.Visible = true;
                        break;
                }
            }
            else
            {
                _blueprint1.Visible = false;
                _blueprint2.Visible = false;
                _blueprint3.Visible = false;
            }
        }


        #region IFastAccess implementation
        /// <summary>
        /// Synchronized on a static method locks on the type, so only one thread at a time runs
        /// this method. Two first calls therefore cannot both build the shared map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetCareerRaceButtonV2FastToken(FastTokenKey fastTokenKey, int level)
        {
            // Each key pairs this class's assembly-qualified name with a member name. Fields take
            // tokens 1 to 34, and the properties Index, Locked, Selected and Data take 35 to 38.
            // The 38 passed to the constructor is only the initial capacity.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(38) {    { new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_index"), 1} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_locked"), 2} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_selected"), 3} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_mainContent"), 4} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bgContainer"), 5} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bg"), 6} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bgLocked"), 7} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bgSelected"), 8} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_completedContainer"), 9} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_completeCheckmark"), 10} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_lockedIco"), 11} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophyContainer"), 12} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophyCompletedContainer"), 13} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophyList"), 14} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophyCompletedList"), 15} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_levelLabel"), 16} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_conditionContainer"), 17} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_lockedConditionlabel"), 18} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_lockedConditionIco"), 19} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_raceTypeIco"), 20} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_data"), 21} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bluePrintContainer"), 22} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bluePrintBG"), 23} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_blueprintIco"), 24} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_blueprintAmountLabel"), 25} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophy1"), 26} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophy2"), 27} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_trophy3"), 28} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_blueprint1"), 29} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_blueprint2"), 30} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_blueprint3"), 31} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_isBoss"), 32} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_bossImg"), 33} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "_lockedConditionContainer"), 34} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "Index"), 35} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "Locked"), 36} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "Selected"), 37} ,
{new FastTokenKey("[UserInterface.dll]UserInterface.Menus.CareerMenu.CareerRaceButtonV2", "Data"), 38} ,};
            int value;
            // A name declared here returns its token with the level packed into bit 24 and up. For
            // example, "_locked" at level 1 gives 2 | (1 << 24) = 16777218. Any other name is
            // asked of ContainerControl with level + 1.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
                value = ContainerControl.GetFastTokenAtLevel(fastTokenKey, level + 1);
            else
                value |= level << 24;
            return value;
        }

        /// <summary>
        /// Level 0 means the token belongs to this class. Any higher level goes to the base with
        /// level - 1, undoing the + 1 that GetCareerRaceButtonV2FastToken added when it passed the name along.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level == 0)
            {
                switch (token)
                {
                    // Index and Data have no setter, so writes to their tokens are accepted and
                    // ignored rather than throwing.
                    case 35:
                        break;
                    case 38:
                        break;

                    // Field tokens 1 to 34 assign the field directly through a cast. A value of
                    // the wrong type throws InvalidCastException, and null for an int or bool
                    // field throws NullReferenceException on unboxing.
                    case 1:
                        _index = (int)value;
                        break;

                    case 2:
                        _locked = (bool)value;
                        break;

                    case 3:
                        _selected = (bool)value;
                        break;

                    case 4:
                        _mainContent = (ContainerControl)value;
                        break;

                    case 5:
                        _bgContainer = (ContainerControl)value;
                        break;

                    case 6:
                        _bg = (BitmapBase)value;
                        break;

                    case 7:
                        _bgLocked = (BitmapBase)value;
                        break;

                    case 8:
                        _bgSelected = (BitmapBase)value;
                        break;

                    case 9:
                        _completedContainer = (ContainerControl)value;
                        break;

                    case 10:
                        _completeCheckmark = (BitmapBase)value;
                        break;

                    case 11:
                        _lockedIco = (BitmapBase)value;
                        break;

                    case 12:
                        _trophyContainer = (ContainerControl)value;
                        break;

                    case 13:
                        _trophyCompletedContainer = (ContainerControl)value;
                        break;

                    case 14:
                        _trophyList = (List<BitmapBase>)value;
                        break;

                    case 15:
                        _trophyCompletedList = (List<BitmapBase>)value;
                        break;

                    case 16:
                        _levelLabel = (TextBase)value;
                        break;

                    case 17:
                        _conditionContainer = (ContainerControl)value;
                        break;

                    case 18:
                        _lockedConditionlabel = (TextBase)value;
                        break;

                    case 19:
                        _lockedConditionIco = (BitmapBase)value;
                        break;

                    case 20:
                        _raceTypeIco = (BitmapBase)value;
                        break;

                    case 21:
                        _data = (Race)value;
                        break;

                    case 22:
                        _bluePrintContainer = (ContainerControl)value;
                        break;

                    case 23:
                        _bluePrintBG = (BitmapBase)value;
                        break;

                    case 24:
                        _blueprintIco = (BitmapBase)value;
                        break;

                    case 25:
                        _blueprintAmountLabel = (TextBase)value;
                        break;

                    case 26:
                        _trophy1 = (BitmapBase)value;
                        break;

                    case 27:
                        _trophy2 = (BitmapBase)value;
                        break;

                    case 28:
                        _trophy3 = (BitmapBase)value;
                        break;

                    case 29:
                        _blueprint1 = (BigBlueprint)value;
                        break;

                    case 30:
                        _blueprint2 = (BigBlueprint)value;
                        break;

                    case 31:
                        _blueprint3 = (BigBlueprint)value;
                        break;

                    case 32:
                        _isBoss = (bool)value;
                        break;

                    case 33:
                        _bossImg = (BitmapBase)value;
                        break;

                    case 34:
                        _lockedConditionContainer = (ContainerControl)value;
                        break;


                    // The writable properties go through their setters, which store into the same
                    // fields as tokens 2 and 3.
                    case 36:
                        Locked = (bool)value;
                        break;

                    case 37:
                        Selected = (bool)value;
                        break;

                    // A level-0 token outside 1 to 38 does not name a member of this class, so it
                    // throws FastAccessException.
                    default:
                        throw new FastAccessException(token);
                }
                return;
            }
            base.SetFastValueAtLevel(token, level - 1,  value);
        }

        /// <summary>
        /// Mirrors SetFastValue. At level 0 it returns the field or property for tokens 1 to 38,
        /// with value types boxed, and throws FastAccessException for other tokens. Higher levels
        /// are forwarded to the base with level - 1.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {

            if (level == 0)
            {
                switch (token)
                {

                    case 1:
                        return _index;


                    case 2:
                        return _locked;


                    case 3:
                        return _selected;


                    case 4:
                        return _mainContent;


                    case 5:
                        return _bgContainer;


                    case 6:
                        return _bg;


                    case 7:
                        return _bgLocked;


                    case 8:
                        return _bgSelected;


                    case 9:
                        return _completedContainer;


                    case 10:
                        return _completeCheckmark;


                    case 11:
                        return _lockedIco;


                    case 12:
                        return _trophyContainer;


                    case 13:
                        return _trophyCompletedContainer;


                    case 14:
                        return _trophyList;


                    case 15:
                        return _trophyCompletedList;


                    case 16:
                        return _levelLabel;


                    case 17:
                        return _conditionContainer;


                    case 18:
                        return _lockedConditionlabel;


                    case 19:
                        return _lockedConditionIco;


                    case 20:
                        return _raceTypeIco;


                    case 21:
                        return _data;


                    case 22:
                        return _bluePrintContainer;


                    case 23:
                        return _bluePrintBG;


                    case 24:
                        return _blueprintIco;


                    case 25:
                        return _blueprintAmountLabel;


                    case 26:
                        return _trophy1;


                    case 27:
                        return _trophy2;


                    case 28:
                        return _trophy3;


                    case 29:
                        return _blueprint1;


                    case 30:
                        return _blueprint2;


                    case 31:
                        return _blueprint3;


                    case 32:
                        return _isBoss;


                    case 33:
                        return _bossImg;


                    case 34:
                        return _lockedConditionContainer;


                    // Property tokens read through the getters, which return the same values as
                    // tokens 1, 2, 3 and 21.
                    case 35:
                        return Index;


                    case 36:
                        return Locked;


                    case 37:
                        return Selected;


                    case 38:
                        return Data;


                    default:
                        throw new FastAccessException(token);
                }
            }
            return base.GetFastValueAtLevel(token, level - 1);
        }
        #endregion
	}
}
