/*
 * Shows the end-of-race popup. Show stores the RaceEndPopupArgs, sets the title text and glow from
 * the result, fills the score box, then starts a chained intro: a "TRACK"/"COMPLETE" banner slides
 * in over a black band that starts collapsed, slides back out, and only then are the title, score
 * box and continue button made visible. The continue button gets its click handler only after the
 * score box raises OnAnimOver. Hide asks the end cutscene to hide its menu room and calls
 * LoadTycoon for the authenticated FedId before the base hide runs.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Color = Ixtarex.Engine.Color32;
using Game.Online;
using EngineOnline;
using EngineOnline.Engine;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.Graphics.MenuRoom;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg;
using Game.Utils;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.RaceEndPopup
{
    using Race = Game.Data.Race;
    public class RaceEndPopup : PopupBase
    {
        Sprite _trackCompletedBG;
        TextBase _completed;
        TextBase _track;
        TextBase _title;
        RaceScoreBox _raceBox;
        FancyButton _continueButton;
        RectangleSprite _blocker;

        /// <summary>
        /// Set in Show by an as cast, so it is null unless data.Data is a RaceEndPopupArgs;
        /// HandlePosition, the score box and Hide all read it without a check.
        /// </summary>
        RaceEndPopupArgs _data;
        GlowFilter _titleGlow;


        public RaceEndPopup()
        {
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            _data = data.Data as RaceEndPopupArgs;
            HandlePosition();
            _raceBox.SetContent(_data);
            StartAnimation();
        }

        /// <summary>
        /// Picks the title label for the racing mode. RUSH_HOUR ignores the flag and shows the
        /// finishing position out of the field size, e.g. Position 3 with nbCars 8 gives "Position
        /// : 3 / 8". Modes not listed leave the title empty.
        /// </summary>
        string WinOrLooseText(bool win)
        {
            string result = "";

            switch (_data.PathCompletedsArg.racingModeRules.racingMode)
            {
                case RacingProgression.RacingMode.COSMOLEAGUE_CUP:
                    result = win ? "1st Place!" : "2nd Place!";
                    break;
                case RacingProgression.RacingMode.RISING_TYCOON_GP:
                case RacingProgression.RacingMode.RISING_TYCOON_WEEK_CHAMPIONSHIP:
                    result = win ? "Win!" : "Lost!";
                    break;
                case RacingProgression.RacingMode.Faceoff:
                    result = win ? "1st Place!" : "2nd Place!";
                    break;
                case RacingProgression.RacingMode.RUSH_HOUR:
                    result = string.Format("Position : {0} / {1}",_data.PathCompletedsArg.Position , _data.PathCompletedsArg.racingModeRules.nbCars  );
                    break;
                case RacingProgression.RacingMode.GP_FLASH_EVENT:
                    result = win ? "Win!" : "Lost!";
                    break;
                case RacingProgression.RacingMode.SOCIAL_GRID:
                    result = win ? "1st Place!" : "2nd Place!";
                    break;
                case RacingProgression.RacingMode.TIME_TASK:
                    result = win ? "Win!" : "Lost!";
                    break;

            }
            return result;
        }

        void HandlePosition()
        {
            // Starts as black, so if a hex parse below fails the glow stays black.
            Color c = Color.Black;
            // Either condition counts as a win, so Position 2 with hasWin true still gets the win
            // text and the first glow colour.
            if (_data.PathCompletedsArg.Position == 1 || _data.PathCompletedsArg.hasWin)
            {
                _title.Text = WinOrLooseText(true);
                Color.TryParseHex("1a36df", out c);
            }
            else
            {
                _title.Text = WinOrLooseText(false);
                Color.TryParseHex("9c1515", out c);
            }

            // The glow that ends up on the title has strength 2 and a blur of 20 on both axes, and
            // it is the title's only filter.
            _titleGlow = new GlowFilter(c, 6f, 6f, 2f, false);
            _titleGlow.Strength = 2;
            _titleGlow.BlurX = 20;
            _titleGlow.BlurY = 20;
            _title.Filters = new Filter[] { _titleGlow };
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            Rectangle __vw = LocalViewport;

            // Added before every other child, so it sits underneath them, spans the whole local
            // viewport and starts at near-zero alpha.
            _blocker = new RectangleSprite(__vw, Color.Black, Color.Black, 1f, -1, -1);
            _blocker.Alpha = .00001f;
            AddChild(_blocker);

            _trackCompletedBG = new Sprite();
            _trackCompletedBG.Graphics.BeginFill(0x0);
            // The rectangle runs from -300 to 300 around the sprite's origin, so the band is
            // centred on the Y that AlignAssets gives it, the viewport's middle.
            _trackCompletedBG.Graphics.DrawRect(0, -300, __vw.Width, 600);
            _trackCompletedBG.Graphics.EndFill();
            _trackCompletedBG.Alpha = .00001f;
            AddChild(_trackCompletedBG);
            // Starts squashed vertically so the intro tween can open it out.
            _trackCompletedBG.ScaleY = .01f;

            _track = new TextBase();
            _track.Name = "_track";
            _track.FontSize = 165;
            _track.Width = __vw.Width;
            _track.TextColor = 0xF3AD15;
            _track.Align = TextFormatAlign.Center;
            _track.MouseEnabled = false;
            _track.Text = "TRACK";
            _track.Alpha = .00001f;
            AddChild(_track);

            _completed = new TextBase();
            _completed.Name = "_completed";
            _completed.FontSize = 175;
            _completed.Width = __vw.Width;
            _completed.TextColor = 0xF3AD15;
            _completed.Align = TextFormatAlign.Center;
            _completed.MouseEnabled = false;
            _completed.Text = "COMPLETE";
            _completed.Alpha = .00001f;
            AddChild(_completed);

            _title = new TextBase();
            _title.Name = "_title";
            _title.FontSize = 175;
            _title.Width = __vw.Width;
            _title.TextColor = 0xFFFDFF;
            _title.Align = TextFormatAlign.Left;
            _title.VAlign = TextFormatVAlign.Bottom;
            _title.MouseEnabled = false;
            _title.Text = "YOU WON!";
            AddChild(_title);
            _raceBox = new RaceScoreBox();
            AddChild(_raceBox);
            _raceBox.Visible = false;
            _title.Visible = false;

            _continueButton = MenuUtils.CreateDefaultNineSliceButton(300, 75, "CONTINUE");
            AddChild(_continueButton);
            _continueButton.Visible = false;

            // Runs after every child exists because the layout reads text heights and the button's
            // size.
            AlignAssets();

        }


        /// <summary>
        /// Keeps each text's laid-out X, pushes TRACK 500 to the left and COMPLETE 500 to the
        /// right, then tweens both back with 300 and 325 start delays. COMPLETE starts last, so its
        /// completion hands off to TrackAnimComplete.
        /// </summary>
        void StartAnimation()
        {
            float trackinitialPosX = _track.X;
            float completeInitPosX = _completed.X;

            // These offsets must come after the X values are saved, or the tweens would return the
            // texts to the shifted spots.
            _track.X -= 500;
            _completed.X += 500;
            Tween.To(_trackCompletedBG, 350f, new TweenProperties(new { _H=.4f ,  _V=1f  }, 0f, Easing.Quartic.EaseOut));
            Tween.To(_track, 350f, new TweenProperties(new { Alpha = 1f, X = trackinitialPosX }, 300f, Easing.Quartic.EaseOut));
            Tween.To(_completed, 350f, new TweenProperties(new { Alpha = 1f, X = completeInitPosX }, 325f, Easing.Quartic.EaseOut){ OnComplete = TrackAnimComplete });
        }

        /// <summary>
        /// After a 750 delay the band closes and both texts fade while moving another 500 in the
        /// same direction they came in, so they leave by the opposite side. COMPLETE's tween again
        /// drives the next step.
        /// </summary>
        void TrackAnimComplete(object sender)
        {
            Tween.To(_trackCompletedBG, 350f, new TweenProperties(new { _H = 0f }, 750f, Easing.Quartic.EaseIn));
            Tween.To(_track, 350f, new TweenProperties(new { Alpha = 0f, X = _track.X + 500f }, 750f, Easing.Quartic.EaseIn));
            Tween.To(_completed, 350f, new TweenProperties(new { Alpha = 0f, X = _completed.X - 500f }, 750f, Easing.Quartic.EaseIn){ OnComplete = ShowResult });
        }

        void ShowResult(object sender)
        {
            _title.Visible = true;
            _raceBox.Visible = true;
            _continueButton.Visible = true;

            // Subscribed before StartAnimation so the end event is caught even if the box raises
            // it straight away.
            _raceBox.OnAnimOver += OnAnimRAceBoxOver;
            _raceBox.StartAnimation();
        }

        void OnAnimRAceBoxOver()
        {
            // Unhooked so a later run doesn't stack handlers. The continue button has been visible
            // since ShowResult but does nothing until this point.
            _raceBox.OnAnimOver -= OnAnimRAceBoxOver;
            _continueButton.onClick += OnClick;
        }

        void AlignAssets()
        {
            Rectangle __vw = LocalViewport;
            
            // Centres the score box in the viewport using its AnchorBounds size.
            _raceBox.X = __vw.X + __vw.Width * .5f - _raceBox.AnchorBounds.Width * .5f;
            _raceBox.Y = __vw.Y + __vw.Height * .5f - _raceBox.AnchorBounds.Height * .5f;

            _trackCompletedBG.X = __vw.X;
            _trackCompletedBG.Y = __vw.Y + __vw.Height * .5f;

            _title.Y = __vw.Y + 150;
            _title.X = __vw.X; 

            // TRACK sits 10 above the band's centre line and COMPLETE 10 below it.
            _track.Y = _trackCompletedBG.Y - _track.TextHeight - 10;
            _completed.Y = _trackCompletedBG.Y + 10;
            // Pins the button to the bottom-right corner with a 100 margin on the right and 50 at
            // the bottom.
            _continueButton.X = (__vw.X + __vw.Width) - _continueButton.Width - 100;
            _continueButton.Y = (__vw.Y + __vw.Height) - _continueButton.Height - 50;
        }



        void OnTap(object sender, TouchEventArgs touchEvent)
        {

            Hide();
        }

        void OnClick()
        {
            // Removed first so a second click can't run Hide again.
            _continueButton.onClick -= OnClick;
            Hide();
        }

        public override void Hide()
        {
            // Needs _data from Show with a non-null endCutscene. The menu room and the tycoon load
            // are requested before base.Hide.
            _data.endCutscene.HideMenuRoom(true);
            Stage.World.GetGlobalComponent<GameClientComponent>().LoadTycoon(Stage.World.GetAuthentication().FedId, true);
   
            base.Hide();
        }

    }

    public class RaceEndPopupArgs
    {
        public float GhostTime;
        public CarControllerBase.PathCompletedEventArgs PathCompletedsArg;
        public Race Race;
        public RaceConfig config;
        public MenuRoomComponent endCutscene;
        public RaceTrophy trophies;
        public RacingEventComponent currentEvent;

        /// <summary>
        /// Reads and writes go through _raceManagerRef.Target; this object keeps no other reference
        /// to the manager.
        /// </summary>
        public RaceManager raceManager
        {
            get => _raceManagerRef.Target;
            set => _raceManagerRef.Target = value;
        }

        WeakRef<RaceManager> _raceManagerRef = new WeakRef<RaceManager>(null);

        public bool haswon = false;

        /// <summary>
        /// Only the win flag and config come from here; the caller sets the other public fields
        /// after construction.
        /// </summary>
        public RaceEndPopupArgs(bool hasWon, RacingProgression.RacingMode racingMode, RaceConfig config)
        {
            haswon = hasWon;
            this.config = config;
        }

        /// <summary>
        /// Returns the flag given to the constructor, not PathCompletedsArg.hasWin, which is what
        /// the popup checks.
        /// </summary>
        public bool DidPlayerWin()
        {
            return haswon;
        }
    }
}
