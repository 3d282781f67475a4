/*
 * Builds the pre-race intro overlay: a race icon, a race type title and a description, stacked and
 * centred near the top of the viewport. The icon and texts come from the race's trophy-condition
 * id and racing mode, and the Practice and Boss ids override the table text. Layout runs only when
 * the control is added to the stage, so every display field stays null until then, and Resize and
 * OnTapToContinue rely on it having run. The hand tweens chain into an endless loop whose current
 * tween is kept in _handMovement. OnTapToContinue hides the overlay once, advances the race phase
 * and slides both containers off screen.
 */
using System;
using System.Linq;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Config;
using UserInterface.Utilities;
using UserInterface.Controls;
using Ixtarex.Aspects;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Settings;
using Game.Data;
using UserInterface.Assets;

namespace UserInterface.Menus.Racing
{
    class RaceTapToStart : ContainerControl
    {
        #region Fields

        private ContainerControl _container;
        private ContainerControl _topContainer;

        private NineSliceSprite _raceTypeBG;
        private NineSliceSprite _raceDescriptionBG;
        private TextBase _raceTypeTxt;
        private TextBase _raceDescriptionTxt;
        private BitmapBase _flags;

        // screen bottom left
        private ContainerControl _bottomLeftContainer;
        private BitmapBase _phone;
        private BitmapBase _hand;
        private BitmapBase _mouseKeyboard;
        private TextBase _tapToStartTxt;
        /// <summary>
        /// Holds whichever step of the hand loop is currently running; each step overwrites it, so
        /// stopping it halts the whole cycle.
        /// </summary>
        private Tween _handMovement;

        /// <summary>
        /// Its trophy-condition Id and RacingMode choose the icon, the title and the description.
        /// </summary>
        private Race _race;
        private GreaseSettingsComponent _greaseSettings;

        #endregion

        #region Constructor.

        public RaceTapToStart(Race currentRace)
        {
            _race = currentRace;
            // Init is attached here rather than called, so no child exists until the control
            // reaches the stage.
            AddedToStage += Init;
            _greaseSettings = GameApplication.Instance.Settings.GetComponent<GreaseSettingsComponent>();
        }

        #endregion

        #region Flash interface.

        private void Init(object sender, EventArgs e)
        {
            // container for everything
            _container = new ContainerControl();
            AddChild(_container);

            _topContainer = new ContainerControl();
            _container.AddChild(_topContainer);
            var bounds = LocalViewport;

            string flagasset = "";
            // Practice races always show the tutorial icon, and every other id gets the icon for
            // its racing mode.
            if (_race.ListTrophyConditions.Id != "Practice")
            {
                flagasset = MenuUtils.GetRaceIcon(_race.RacingMode);
            }
            else
            {
                flagasset = "Menus/assets/png/" + racing.icon_tutorialrace;
            }

            _flags = new BitmapBase(flagasset, false, 50, 50);
            _topContainer.AddChild(_flags);

            // Takes the first row for this racing mode, excluding the Practice row; with no match
            // it yields null, the ?. chain passes null text, and CreateText substitutes its
            // placeholder.
            var conditionPerType = TrophyConditionPerTypes.Table.Where(tcpt => tcpt.RaceType == _race.RacingMode && tcpt.Id != "Practice").FirstOrDefault();

            _raceTypeTxt = CreateText(conditionPerType?.TypeName?.LocString(), bounds.Width, 104, 104, 0xEAECF6);
            _raceTypeTxt.X = bounds.X;
            // if the game mode is practice, we want to overwrite the Type.
            if (_race.ListTrophyConditions.Id == "Practice")
            {
                _raceTypeTxt.Text = "menu.PRACTICE".LocString();
            }
            else if (_race.ListTrophyConditions.Id == "Boss")
            {
                _raceTypeTxt.Text = "menu.BOSS".LocString();
            }

            _topContainer.AddChild(_raceTypeTxt);

            // Face-off boss icons are fitted to 110 wide and the others to 128 tall, with the
            // scale copied to the other axis to keep the aspect ratio: a 50x50 bitmap given Height
            // 128 scales by 2.56 on both axes, becoming 128x128.
            if (_race.RacingMode == RacingProgression.RacingMode.FaceOffBoss)
            {
                _flags.Width = 110;
                _flags.ScaleY = _flags.ScaleX;
            }
            else
            {
                _flags.Height = 128;
                _flags.ScaleX = _flags.ScaleY;
            }

            // Centres the icon: with bounds.X 0, width 1920 and an icon 128 wide, X = 960 - 64 =
            // 896.
            _flags.X = bounds.X + bounds.Width * 0.5f - _flags.Width * 0.5f;
            _flags.Y = bounds.Y + 64;

            // Each Y is derived from the element above it (icon, then title 24 below, then
            // description 8 below), so the icon must be scaled before these lines run.
            _raceTypeTxt.Y = _flags.Y + _flags.Height + 24;

            _raceDescriptionTxt = CreateText(conditionPerType?.TypeDescription?.LocString(), bounds.Width, 65, 64, 0xEAECF6);
            _raceDescriptionTxt.Y = _raceTypeTxt.Y + _raceTypeTxt.Height + 8;
            _raceDescriptionTxt.X = bounds.X;
            _topContainer.AddChild(_raceDescriptionTxt);
            // if the game mode is practice, we want to overwrite the Type.
            if (_race.ListTrophyConditions.Id == "Practice")
            {
                _raceDescriptionTxt.Text = "menu.PRACTICE_DESC".LocString();
            }
            else if (_race.ListTrophyConditions.Id == "Boss")
            {
                _raceDescriptionTxt.Text = "menu.BOSS_DESC".LocString();
            }

            // screen bottom left 
            _bottomLeftContainer = new ContainerControl();
            _container.AddChild(_bottomLeftContainer);
        }

        /// <summary>
        /// One stroke of the loop HandDown, HandUp, HoldDown, HandDown: it moves the hand 25 down
        /// while fading it to 0.7 alpha over 750 ms.
        /// </summary>
        private void HandDown(object sender)
        {
            _handMovement = Tween.To(_hand, 750, new TweenProperties(new { Y = _hand.Y + 25, Alpha = 0.7f })
            {
                OnComplete = HandUp
            });
        }

        private void HoldDown(object sender)
        {
            // Tweening Y to its current value moves nothing, so this step only pauses the hand for
            // 400 ms before the next down stroke.
            _handMovement = Tween.To(_hand, 400, new TweenProperties(new { Y = _hand.Y })
            {
                OnComplete = HandDown
            });
        }

        /// <summary>
        /// Returns the hand 25 up to full alpha over 750 ms, undoing HandDown.
        /// </summary>
        private void HandUp(object sender)
        {
            _handMovement = Tween.To(_hand, 750, new TweenProperties(new { Y = _hand.Y - 25, Alpha = 1f })
            {
                OnComplete = HoldDown
            });
        }

        private TextBase CreateText(string text, float width, float height, int fontSize, uint color)
        {
            TextBase tf = new TextBase();
            tf.Width = width;
            tf.Height = height;
            tf.X = 0;
            tf.FontSize = fontSize;
            tf.FontName = "SairaExtraCondensed-BoldItalic";
            tf.TextColor = color;
            tf.Filters = TextColors.BlackShadowRace;
            // Null or empty text becomes "test", so a missing table entry still renders something.
            tf.Text = string.IsNullOrEmpty(text) ? "test" : text;
            tf.Align = TextFormatAlign.Center;
            tf.VAlign = TextFormatVAlign.Center;
            tf.MouseEnabled = false;
            return tf;
        }

        #endregion

        #region Public interface.

        public void OnTapToContinue()
        {
            // Once hidden, later taps do nothing, so the race phase advances a single time per
            // overlay.
            if (Visible == true)
            {
                Visible = false;
                // go to next phase
                var raceManager = Stage.World.EnumerateActiveComponents<RaceManager>().FirstOrDefault();
                raceManager.GoToNextPhase();

                // Over 550 ms the top group slides up past its own height plus 50 and the
                // bottom-left group slides left the same way, both fading to half alpha.
                Tween _bottomLeftanimation = Tween.To(_topContainer, 550, new TweenProperties(new { Y = -_topContainer.Height - 50, Alpha = 0.5f }));
                Tween _topLeftkanimation = Tween.To(_bottomLeftContainer, 550, new TweenProperties(new { X = -_bottomLeftContainer.Width - 50, Alpha = 0.5f }));
                _bottomLeftanimation.OnComplete += (sender) =>
                {
                   
                };

                // The hand loop is stopped and dropped only when touch control is in use, that is
                // when UseMouseKeyboardControl is false.
                if (!_greaseSettings.SavedSettings.UseMouseKeyboardControl)
                {
                    _handMovement?.Stop();
                    _handMovement = null;
                }
            }
        }

        public void Resize()
        {
            // Places the title relative to the icon: 40 above it for face-off boss races and 15
            // above otherwise, and 150 right of its left edge.
            if (_race.RacingMode == RacingProgression.RacingMode.FaceOffBoss)
            {
                _raceTypeTxt.Y = _flags.Y - 40; 
            }
            else
            {
                _raceTypeTxt.Y = _flags.Y - 15;
            }
            _raceTypeTxt.X = _flags.X + 150;
        }

        #endregion
    }
}
