/*
 * Drives one race node on the career map. SetContent binds a race record, picks the race-type icon
 * or the boss head image, and resets the node to unselected. SetLockStatus turns a lock reason
 * into localized condition text and sizes its background, and SetRaceProgress lights the trophy
 * icons. The Locked, Selected and IsBoss setters share three flags and decide which of the car-on,
 * car-off, locked and boss visuals show. Selecting an unlocked node starts a looping up-and-down
 * tween that deselecting or rebinding stops.
 */
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.CareerMenu
{
    [UIDesigner("D:\\projects\\grease\\local_game\\UserInterface\\Menus\\CareerMenu\\CareerRaceButtonV3.cs", "", 32)]
    [UIAsset("Menus/UITemplates/career_map/RaceNodeInfosView.ui")]
    [Aspect]
    public class CareerRaceButtonV3 : ContainerControl, IFastAccess
    {
        [GApi]public int Index
        {
            get
            {
                return _index;
            }
        }

        /// <summary>
        /// Setting true hides both car containers and shows the boss head for bosses. Setting false
        /// shows car-on if selected, otherwise car-off unless the node is a boss.
        /// </summary>
        [GApi]public bool Locked
        {
            get
            {
                return _locked;
            }
            set
            {
                _locked = value;
                if (_locked)
                {
                    _containerCarOn.Visible = _containerCarOff.Visible = false;
                    // An empty condition means there is no reason text to display, so the panel
                    // stays hidden even though the node is locked.
                    _lockedContainer.Visible = (_condition == "" ? false : true);
                    _bossImg.Visible = IsBoss;
                }

                else
                {
                    _lockedContainer.Visible = false;
                    if (Selected)
                    {
                        _containerCarOn.Visible = true;
                        _containerCarOff.Visible = false;
                    }
                    else
                    {
                        _containerCarOn.Visible = false;
                        _containerCarOff.Visible = !_isBoss;
                    }
                }
            }
        }
        /// <summary>
        /// Selection only takes visual effect when unlocked; a selected but locked node renders
        /// like an unselected locked one.
        /// </summary>
        [GApi]public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                _selected = value;
                if (_selected == true && _locked == false)
                {
                    _containerCarOn.Visible = true;
                    _bossImg.Visible = _containerCarOff.Visible = false;
                    // Stopping first avoids stacking tweens on repeated selection, and it restores
                    // the saved Y before StartAnimationLoop records it again, so the base position
                    // cannot drift upward by being captured mid-bounce.
                    StopAnimationLoop();
                    StartAnimationLoop();
                }
                else
                {
                    if (_locked == true)
                    {
                        _containerCarOn.Visible = _containerCarOff.Visible = false;
                        _lockedContainer.Visible = (_condition == "" ? false : true);
                        _bossImg.Visible = _isBoss;
                    }
                    else
                    {
                        _containerCarOn.Visible = false;
                        _lockedContainer.Visible = false;
                        _containerCarOff.Visible = !_isBoss;
                        _bossImg.Visible = _isBoss;
                    }

                    StopAnimationLoop();
                }
            }
        }
        [GApi]public Game.Data.Race Data => _data;
        [GApi]int _index;
        [GApi]bool _locked;
        [GApi]bool _selected;
        [GApi]bool _isBoss = false;
        /// <summary>
        /// Empty means no lock text to show; filled by SetLockStatus and read by the Locked and
        /// Selected setters.
        /// </summary>
        [GApi]string _condition = "";
        [GApi]Game.Data.Race _data;
        /// <summary>
        /// Y of the car-on container captured when the loop starts, written back when it stops.
        /// </summary>
        [GApi]float _initialYPos;
        /// <summary>
        /// Null whenever no loop is running; StopAnimationLoop relies on this to do nothing.
        /// </summary>
        [GApi]Tween _upAndDownAnimationTween;

        /// <summary>
        /// These accessors look the child up by name on every read rather than caching it, so the
        /// loaded layout must contain each named child.
        /// </summary>
        [GApi]ContainerControl _containerCarOn => GetChildByName<ContainerControl>("CarOnContainer");
        [GApi]ContainerControl _containerCarOff => GetChildByName<ContainerControl>("CarOffContainer");
        [GApi]ContainerControl _lockedContainer => GetChildByName<ContainerControl>("LockedContainer");
        [GApi]TextWithIcon _lockedTxtWithIcon => _lockedContainer.GetChildByName<TextWithIcon>("LockedTextWithIcon");
        [GApi]NineSliceSprite _lockedBg => _lockedContainer.GetChildByName<NineSliceSprite>("Bg");

        [GApi]const float _trophySpacing = -20;
        [GApi]BitmapBase _bossImg => GetChildByName<BitmapBase>("BossImg");

        [GApi]ContainerControl _trophyContainerOn => _containerCarOn.GetChildByName<ContainerControl>("TrophyContainer");
        [GApi]ContainerControl _trophyContainerOff => _containerCarOff.GetChildByName<ContainerControl>("TrophyContainer");

        [GApi]BitmapBase _raceTypeIcoOn => _containerCarOn.GetChildByName<BitmapBase>("RaceType");
        [GApi]BitmapBase _raceTypeIcoOff => _containerCarOff.GetChildByName<BitmapBase>("RaceType");

        [GApi]TextBase _raceIndexNumber => _containerCarOn.GetChildByName<TextBase>("RaceNumber");

        /// <summary>
        /// The boss head is visible only when the node is a boss, locked and not selected. For
        /// example, a locked unselected boss shows it, while an unlocked boss hides it.
        /// </summary>
        [GApi]public bool IsBoss
        {
            get
            {
                return _isBoss;
            }
            set
            {
                _isBoss = value; 

                if ((_selected && _isBoss) || (!_locked && _isBoss))
                {
                    _bossImg.Visible = false;
                }
                else
                {
                    _bossImg.Visible = _isBoss;
                }
                _bossImg.UpdateLayout();
            }
        }

        /// <summary>
        /// Init builds the hit area first. MouseChildren is false so pointer events target the
        /// button itself rather than its children.
        /// </summary>
        [Init]
        public CareerRaceButtonV3()
        {
            Init();
            MouseChildren = false;

            AddedToStage += OnAddedToStage;
            // The two handlers unsubscribe themselves when the control is removed from the stage.
            RemovedFromStage += OnDestroy;
        }

        void OnDestroy(object sender, EventArgs e)
        {
            AddedToStage -= OnAddedToStage;
            RemovedFromStage -= OnDestroy;
        }
        void OnAddedToStage(object sender, EventArgs e)
        {

        }

        [Uil(CreateMode.Auto)]
        void Init()
        {
            // Fixed 200 by 295 anchor bounds; the rectangle below fills them with alpha just above
            // zero, giving the button a filled area of that size without being visible.
            AnchorBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, 200, 295);
            var rect = new RectangleSprite(AnchorBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1, -1, -1);
            rect.Alpha = 0.000001f;
            AddChild(rect);
        }

        /// <summary>
        /// Boss nodes load the boss character's head image, while other nodes pick an icon from the
        /// trophy condition list id. _isBoss must therefore be set before SetContent calls this.
        /// </summary>
        void SetRaceType(Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode type)
        {

            if (_isBoss)
            {
                // FirstOrDefault yields null when no character has the boss ID; the else branch
                // then uses a fixed tutorial character image.
                Game.Data.Character bossCharacter = Game.Data.Characters.Table.Where(boss => boss.ID == _data.CharacterBossID).FirstOrDefault();
                if(bossCharacter != null)
                {
                    _bossImg.Img = bossCharacter.HeadImagePath;
                }
                else
                {
                    _bossImg.Img = "Menus/assets/png/" + UserInterface.Assets.tutorial.menuchar_henry;
                }
                
                // After the height is fixed, copying ScaleY into ScaleX keeps both axes at the
                // same scale.
                _bossImg.Height = 154.7f;
                _bossImg.ScaleX = _bossImg.ScaleY;
                _bossImg.Visible = !_selected;

                _bossImg.UpdateLayout();

                // The boss branch takes the icon from the data's own mode rather than the type
                // argument.
                _raceTypeIcoOff.Img = _raceTypeIcoOn.Img = MenuUtils.GetRaceIcon(_data.RacingMode);
            }
            else
            {
                // The condition ids "Practice" and "Boss" override the mode-based icon.
                if (_data.ListTrophyConditions.Id == "Practice")
                    _raceTypeIcoOff.Img = _raceTypeIcoOn.Img = "Menus/assets/png/" + UserInterface.Assets.racing.icon_tutorialrace;
                else if (_data.ListTrophyConditions.Id == "Boss")
                    _raceTypeIcoOff.Img = _raceTypeIcoOn.Img = "Menus/assets/png/" + UserInterface.Assets.racing.icon_bossrace;
                else
                _raceTypeIcoOff.Img = _raceTypeIcoOn.Img = MenuUtils.GetRaceIcon(type);
                _raceTypeIcoOff.UpdateLayout();
                _raceTypeIcoOn.UpdateLayout();
            }
        }

        /// <summary>
        /// For bosses both car containers are hidden, and a boss with three trophies is dimmed to
        /// half alpha. Trophies are updated in both the on and off containers so whichever is
        /// visible matches.
        /// </summary>
        [GApi]public void SetRaceProgress(Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg progression)
        {
            if (_isBoss)
            {
                _containerCarOn.Visible = false;
                _containerCarOff.Visible = false;

                // A null progression skips the dimming and, in SetVisualProgression, leaves every
                // trophy off.
                if(progression != null)
                if (progression.trophiesCnt == 3)
                {
                    _bossImg.Alpha = .5f;
                    _bossImg.Visible = !_selected;
                }
            }

            SetVisualProgression(_trophyContainerOn, progression);
            SetVisualProgression(_trophyContainerOff, progression);
        }
        /// <summary>
        /// Resets first, then lights the first trophiesCnt trophies in bronze, silver, gold order.
        /// For example, a count of 2 lights bronze and silver while gold stays off; counts above 3
        /// still light only three, and zero or negative light none.
        /// </summary>
        void SetVisualProgression(ContainerControl trophyContainer, Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg progression)
        {
            ResetVisualProgressions(trophyContainer);

            if (progression != null)
            {
                for (int i = 0; i < progression.trophiesCnt; i++)
                {
                    switch (i)
                    {
                        case 0:
                            ((trophyContainer.GetChildByName("TrophyBronze") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = true;
                            ((trophyContainer.GetChildByName("TrophyBronze") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = false;
                            break;
                        case 1:
                            ((trophyContainer.GetChildByName("TrophySilver") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = true;
                            ((trophyContainer.GetChildByName("TrophySilver") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = false;
                            break;
                        case 2:
                            ((trophyContainer.GetChildByName("TrophyGold") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = true;
                            ((trophyContainer.GetChildByName("TrophyGold") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = false;
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Each trophy sprite holds an "On" and an "Off" bitmap; resetting shows Off for all three.
        /// </summary>
        void ResetVisualProgressions(ContainerControl trophyContainer)
        {
            ((trophyContainer.GetChildByName("TrophyBronze") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = false;
            ((trophyContainer.GetChildByName("TrophyBronze") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = true;
            ((trophyContainer.GetChildByName("TrophySilver") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = false;
            ((trophyContainer.GetChildByName("TrophySilver") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = true;
            ((trophyContainer.GetChildByName("TrophyGold") as Sprite).GetChildByName("On") as UserInterface.Controls.BitmapBase).Visible = false;
            ((trophyContainer.GetChildByName("TrophyGold") as Sprite).GetChildByName("Off") as UserInterface.Controls.BitmapBase).Visible = true;
        }

        [GApi]public void SetContent(Game.Data.Race data)
        {
            _data = data;
            _index = _data.Index;

            SetRaceType(_data.RacingMode);

            // The shown number is one-based, so index 0 displays "1".
            _raceIndexNumber.Text = (_index + 1).ToString();

            // Restores full opacity in case a previous binding's SetRaceProgress dimmed a
            // completed boss.
            _bossImg.Alpha = 1; 

            StopAnimationLoop();
            // Assigning through the property stops any loop and reapplies visibility from the
            // current Locked and IsBoss flags.
            Selected = false;
        }

        /// <summary>
        /// A node stays locked unless the reason is None or Other. NeedFinishPreviousMap, and
        /// MissingTrophies on a non-boss node, stay locked with an empty condition, which hides the
        /// locked panel.
        /// </summary>
        public void SetLockStatus(Game.Data.Race.EInvalidRaceReason reason, Game.Components.Gameplay.MiniGames.racing.RacingProgression racingProgression)
        {
            bool locked = true;
            _condition = "";

            switch (reason)
            {
                case Game.Data.Race.EInvalidRaceReason.None:
                    locked = false;
                    break;
                case Game.Data.Race.EInvalidRaceReason.MissingCar:
                    // Uses the required car's long name, localized and uppercased.
                    _condition = racingProgression.GetCarInfo(_data.CarIdRequired).Data.LongName.LocString(false).ToLocalUpper();
                    break;
                case Game.Data.Race.EInvalidRaceReason.InvalidCarClass:
                    _condition = "menu.CAR_CLASS".LocString(false) + " " + _data.CarClassRequired;
                    break;
                case Game.Data.Race.EInvalidRaceReason.MissingTrophies:
                    if (_isBoss)
                    {
                        // Formats the required trophy count into the localized message.
                        _condition = "menu.REACH_TROPHIES".LocString(new object[] { _data.TrophyRequired });
                    }
                    break;
                case Game.Data.Race.EInvalidRaceReason.NeedFinishPreviousMap:
                    break;
                case Game.Data.Race.EInvalidRaceReason.InsuffisantPP:
                    // Puts the required PP value directly before the localized suffix with no
                    // space between them.
                    _condition = _data.PlayerCarPPRequired + "menu.PR".LocString(false);
                    break;
                case Game.Data.Race.EInvalidRaceReason.Other:
                    locked = false;
                    break;
            }

            // Assigns through the property so the visuals refresh with the new condition already
            // set.
            Locked = locked;

            _lockedTxtWithIcon.SetText(_condition.ToLocalUpper(), 2000);
            _lockedTxtWithIcon.UpdateLayout();

            // The background spans label plus a 10 unit gap plus icon and is centered in the
            // container. For example, a label of 120, an icon of 30 and a container width of 200
            // give width 160 and X 100 - 80 = 20.
            float bgWidth = _lockedTxtWithIcon.Label.Width + 10 + _lockedTxtWithIcon.Icon.Width;
            _lockedBg.Width = bgWidth;
            _lockedBg.X = _lockedContainer.AnchorBounds.Width * 0.5f - bgWidth * 0.5f;

            if (Locked && _condition == "")
            {
                _lockedContainer.Visible = false;
            }
        }

        /// <summary>
        /// Records the current Y, then tweens the container 40 units up over 1600 time units with
        /// sine easing. Yoyo and Loop make it bounce back and repeat until StopAnimationLoop is
        /// called.
        /// </summary>
        void StartAnimationLoop()
        {
            _initialYPos = _containerCarOn.Y;
            _upAndDownAnimationTween = Tween.To(_containerCarOn, 1600, new TweenProperties(new { y = _initialYPos - 40 }, 0.0f, Easing.Sine.EaseInOut), null);
            _upAndDownAnimationTween.Yoyo = true;
            _upAndDownAnimationTween.Loop = true;
        }
        /// <summary>
        /// Does nothing when no tween exists. Otherwise it stops and clears the tween and puts the
        /// container back at its recorded Y so it does not freeze mid-bounce.
        /// </summary>
        void StopAnimationLoop()
        {
            if (_upAndDownAnimationTween != null)
            {
                _upAndDownAnimationTween.Stop();
                _upAndDownAnimationTween = null;
                _containerCarOn.Y = _initialYPos;
            }
        }

    }
}
