/*
 * Builds and animates the race-end score panel, which shows a trophy counter, the player's time,
 * the opponent's time and the best lap. The constructor only hooks Init to AddedToStage. Init
 * creates every background, text row and the trophy icon, then places the fixed parts through
 * AlignAssets. SetContent stores the result, counts the trophies and fills or hides rows by racing
 * mode. It then calls HandlePosition, which picks the upper or lower row background for the player
 * by win or loss, tints them and places the two time rows. StartAnimation comes last: it counts
 * the trophy number up from zero, slides the three rows in from the left, and raises OnAnimOver
 * when everything ends.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Controls;
using UserInterface.Utilities;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.RaceEndPopup
{
    public class RaceScoreBox : ContainerControl
    {
        /// <summary>
        /// Signature of the completion callback; it takes no arguments, so listeners learn only
        /// that the whole intro animation has ended.
        /// </summary>
        public delegate void OnAnimOverEvent();
        /// <summary>
        /// Public field rather than an event, so a new assignment replaces any earlier listener;
        /// leaving it null is allowed because OnAnimComplete checks before invoking.
        /// </summary>
        public OnAnimOverEvent OnAnimOver; 

        /// <summary>
        /// Full-height backdrop; HandlePosition tints it with the player's row colour on a win and
        /// the opponent's row colour on a loss.
        /// </summary>
        NineSliceSprite _bg;
        NineSliceSprite _bgScore;
        /// <summary>
        /// These two only alias _topPositionBG and _lastPositionBG and stay null until
        /// HandlePosition assigns them.
        /// </summary>
        NineSliceSprite _bgYourTime;
        NineSliceSprite _bgOpponentTime;
        BitmapBase _trophyIco;

        Tween _rollAnim;
        Tween _yourTimeAnim;
        Tween _opponentTimeAnim;
        Tween _bestLapTimeAnim;

        TextBase _trophyAmount;

        Sprite _yourTimeContainer;
        TextBase _yourTimeLabel;
        TextBase _yourTimeValue;
        Sprite _opponentTimeContainer;
        TextBase _opponentTimeLabel;
        TextBase _opponentTimeValue;
        Sprite _bestLapTimeContainer;
        TextBase _bestLapTimeLabel;
        TextBase _bestLapTimeValue;
        RaceEndPopupArgs _data;
        /// <summary>
        /// Value currently shown by the trophy counter, as opposed to _trophyCount, which is the
        /// target the roll tween counts toward.
        /// </summary>
        int _trophies = 0;
        /// <summary>
        /// Public so the roll tween in StartAnimation can drive it by name through the anonymous
        /// Trophies property.
        /// </summary>
        public int Trophies {
            get {
                return _trophies;
            }
            set { 
                _trophies = value;
                // Every write refreshes the label, so each step of the tween shows the
                // intermediate count; flooring an int cast to float gives back the same whole
                // number.
                _trophyAmount.Text = System.Math.Floor((float)_trophies).ToString();
            }
        }

        NineSliceSprite _topPositionBG;
        NineSliceSprite _lastPositionBG;
        /// <summary>
        /// Number of trophies earned, 0 to 3, computed in SetContent and used as the roll tween's
        /// end value.
        /// </summary>
        int _trophyCount;
        /// <summary>
        /// Countdown of unfinished tweens, reset to four by StartAnimation and decremented by
        /// OnAnimComplete.
        /// </summary>
        int _animsRunning;


        /// <summary>
        /// Builds no children here; all fields below stay null until Init runs on AddedToStage.
        /// SetContent or StartAnimation called before that throws a NullReferenceException.
        /// </summary>
        public RaceScoreBox():base()
        {
            this.AddedToStage += new System.EventHandler(this.Init);
        }
        public void StartAnimation() 
        {
            // OnAnimOver fires once, after all four tweens have completed.
            _animsRunning = 4;
            // Rest positions are read before the shift so each tween can return its container to
            // where AlignAssets and HandlePosition left it. For example, a row at X 0 jumps to
            // -150 and slides back to 0.
            float yourTimeStartX = _yourTimeContainer.X;
            float opponentTimeStartX = _opponentTimeContainer.X;
            float bestLapTimeStartX = _bestLapTimeContainer.X;

            _yourTimeContainer.X = _yourTimeContainer.X - 150;
            _opponentTimeContainer.X = _opponentTimeContainer.X - 150;
            _bestLapTimeContainer.X = _bestLapTimeContainer.X - 150;

            // The count target is _trophyCount from SetContent. SetContent reset Trophies to 0, so
            // without it the counter starts from whatever value it last showed.
            _rollAnim = Tween.To(this, 420f, new TweenProperties(new { Trophies = _trophyCount }, 0, Easing.Quartic.EaseOut){OnComplete = OnAnimComplete


                });
            _yourTimeAnim = Tween.To(_yourTimeContainer, 420f, new TweenProperties(new { X = yourTimeStartX }, 100, Easing.Quartic.EaseOut)
            {

                OnComplete = OnAnimComplete
            });
            _opponentTimeAnim = Tween.To(_opponentTimeContainer, 420f, new TweenProperties(new { X = opponentTimeStartX }, 100, Easing.Quartic.EaseOut)
            {

                OnComplete = OnAnimComplete
            });
            // The best-lap row is given 150 in the same slot where the other two rows get 100 and
            // the counter gets 0.
            _bestLapTimeAnim = Tween.To(_bestLapTimeContainer, 420f, new TweenProperties(new { X = bestLapTimeStartX }, 150, Easing.Quartic.EaseOut)
            {

                OnComplete = OnAnimComplete
            });
        }

        /// <summary>
        /// Shared completion handler for all four tweens. The pre-decrement means the first three
        /// calls (4 to 3, 2, 1) return early and only the fourth, reaching 0, invokes OnAnimOver.
        /// </summary>
        void OnAnimComplete(object sender)
        {
            if (--_animsRunning > 0)
                return;
            if (OnAnimOver != null)
                OnAnimOver();
        }

        /// <summary>
        /// Must run after Init and before StartAnimation, since it writes into text fields Init
        /// creates and sets the trophy target the animation uses.
        /// </summary>
        public void SetContent(RaceEndPopupArgs data) 
        {
            _data = data;

            // Each trophy flag set in data.trophies adds one, so the count is 0 to 3. For example,
            // Bronze and Gold set with Silver clear gives 2.
            _trophyCount = 0;
            // A flag counts only when all of its bits are present in data.trophies, tested by
            // masking and comparing with the flag itself.
            _trophyCount += ((int)data.trophies & (int)RaceTrophy.Bronze) == (int)RaceTrophy.Bronze ? 1 : 0;
            _trophyCount += ((int)data.trophies & (int)RaceTrophy.Silver) == (int)RaceTrophy.Silver ? 1 : 0;
            _trophyCount += ((int)data.trophies & (int)RaceTrophy.Gold) == (int)RaceTrophy.Gold ? 1 : 0;
            // The label and backing field are reset directly, not through the Trophies setter, so
            // the roll always starts from zero.
            _trophyAmount.Text = "0";
            _trophies = 0;

            // Race, Drift, Endurance and ScoreToReach fill all three values with times. Drop,
            // StayInZone and TouchTile keep only the player's value and hide everything else.
            // DontSlow keeps the player's value and the best lap. A mode not listed leaves every
            // text at the "00:00:00" set in Init.
            switch (_data.PathCompletedsArg.racingModeRules.racingMode)
            {
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.Race:
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.Drift:
                    // The time variable declared here is in scope for the whole switch block, so
                    // later sections assign to it without declaring it again.
                    var time = Time.FromMilliseconds(data.PathCompletedsArg.TotalTimeInMilliseconds);
                    _yourTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    time = Time.FromMilliseconds(data.GhostTime);
                    _opponentTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _opponentTimeValue.Visible = true;
                    time = Time.FromMilliseconds(_data.PathCompletedsArg.BestLap);
                    _bestLapTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _bestLapTimeValue.Visible = true;
                    break;
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.Drop:
                    time = Time.FromMilliseconds(data.PathCompletedsArg.TotalTimeInMilliseconds);
                    // In Drop the player's value is prefixed as a remaining time, and its label is
                    // hidden because the prefix replaces it.
                    _yourTimeValue.Text = @"Remaining Time : "+TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _opponentTimeValue.Visible = false;
                    _opponentTimeLabel.Visible = false;
                    _bestLapTimeValue.Visible = false;
                    _yourTimeLabel.Visible = false;
                    _bestLapTimeLabel.Visible = false;
                    break;

                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.Endurance:
                    time = Time.FromMilliseconds(data.PathCompletedsArg.TotalTimeInMilliseconds);
                    _yourTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    time = Time.FromMilliseconds(data.GhostTime);
                    _opponentTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _opponentTimeValue.Visible = true;
                    time = Time.FromMilliseconds(_data.PathCompletedsArg.BestLap);
                    _bestLapTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _bestLapTimeValue.Visible = true;
                    break;
                // Unlike the other reduced modes, the best-lap label is left as it is here, so the
                // best-lap row can still show label and value.
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.DontSlow:
                    time = Time.FromMilliseconds(_data.PathCompletedsArg.TotalTimeInMilliseconds);
                    _yourTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    time = Time.FromMilliseconds(_data.PathCompletedsArg.BestLap);
                    _bestLapTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _bestLapTimeValue.Visible = true;

                    _opponentTimeValue.Visible = false;
                    _opponentTimeLabel.Visible = false;
                    _yourTimeLabel.Visible = false;


                    break;
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.StayInZone:
                    // In StayInZone the TotalTimeInMilliseconds field holds a ratio rather than a time,
                    // and it is scaled by 100 as a percentage. For example, 0.75 against a minimum
                    // of 0.6 shows "75 /60 %".
                    _yourTimeValue.Text = String.Format(@"Stay in zone : {0} /{1} %", _data.PathCompletedsArg.TotalTimeInMilliseconds * 100, _data.PathCompletedsArg.racingModeRules.minScoreToReach * 100);
                    _opponentTimeValue.Visible = false;
                    _opponentTimeLabel.Visible = false;
                    _bestLapTimeValue.Visible = false;
                    _yourTimeLabel.Visible = false;
                    _bestLapTimeLabel.Visible = false;
                    

                    break;

                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.ScoreToReach:
                    time = Time.FromMilliseconds(data.PathCompletedsArg.TotalTimeInMilliseconds);
                    _yourTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    time = Time.FromMilliseconds(data.GhostTime);
                    _opponentTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _opponentTimeValue.Visible = true;
                    time = Time.FromMilliseconds(_data.PathCompletedsArg.BestLap);
                    _bestLapTimeValue.Text = TextUtilities.GetMachineTimer(time, TextUtilities.TimeType.Minutes);
                    _bestLapTimeValue.Visible = true;
                    
                    break;
                case Game.Components.Gameplay.MiniGames.racing.RacingProgression.RacingMode.TouchTile:
                    // The raw TotalTimeInMilliseconds value is printed as a point count; for
                    // example, 42 shows "Point 42 /100".
                    _yourTimeValue.Text = String.Format(@"Point {0} /100", _data.PathCompletedsArg.TotalTimeInMilliseconds);
                    _opponentTimeValue.Visible = false;
                    _opponentTimeLabel.Visible = false;
                    _bestLapTimeValue.Visible = false;
                    _yourTimeLabel.Visible = false;
                    _bestLapTimeLabel.Visible = false;
                    

                    break;
            }
            // Runs after the switch so row placement uses the label and value heights as the
            // chosen mode left them.
            HandlePosition();
        }
        /// <summary>
        /// Assigns the two row backgrounds, tints them and vertically places the player and
        /// opponent rows inside them; needs _data from SetContent and the positions set by
        /// AlignAssets.
        /// </summary>
        void HandlePosition() 
        {
            uint bgColor;
            // AlignAssets puts the top background directly above the last one, so a win places the
            // player's time in the upper row and a loss puts it below the opponent's.
            if (_data.DidPlayerWin())
            {
                _bgYourTime = _topPositionBG;
                _bgOpponentTime = _lastPositionBG;
                bgColor = 0x1A3987;
            }
            else
            {
                _bgYourTime = _lastPositionBG;
                _bgOpponentTime = _topPositionBG;
                bgColor = 0x681B1B;
            }
            // The player's row always gets 0x1A3987 and the opponent's 0x681B1B; only which
            // background each row uses changes with the result.
            Colorize.Tint(_bgYourTime, 0x1A3987);
            Colorize.Tint(_bgOpponentTime, 0x681B1B);
            _bgOpponentTime.Alpha = _bgYourTime.Alpha = 0.4f;

            Colorize.Tint(_bg, bgColor);
            _bg.Alpha = 0.3f;

            var vp = LocalViewport;
            _yourTimeLabel.X = 15;
            // Centres the label-plus-value block in its row. For example, a row at Y 500 with
            // height 150, label 50 and value 60 gives 500 + (150 - 110) * 0.5 = 520.
            _yourTimeLabel.Y = _bgYourTime.Y + (_bgYourTime.Height - (_yourTimeLabel.Height + _yourTimeValue.Height)) * 0.5f;
            // The value sits right under the label's text height rather than its box height, so
            // the pair stays tight.
            _yourTimeValue.Y = _yourTimeLabel.Y + _yourTimeLabel.TextHeight;
            _opponentTimeLabel.X = 15;
            _opponentTimeLabel.Y = _bgOpponentTime.Y + (_bgOpponentTime.Height - (_opponentTimeLabel.Height + _opponentTimeValue.Height)) * 0.5f;
            _opponentTimeValue.Y = _opponentTimeLabel.Y + _opponentTimeLabel.TextHeight;
        }
        /// <summary>
        /// Handler for AddedToStage; sizes are fractions of LocalViewport, which is also set as the
        /// anchor bounds.
        /// </summary>
        void Init(object sender, EventArgs e) 
        {
            var viewport = LocalViewport;
            AnchorBounds = viewport;
            _bg = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_full, viewport.Width * 0.52f, viewport.Height, 0, viewport.Width * 0.12f, 0, viewport.Width * 0.12f);
            _bg.Alpha = 0.3f;
            AddChild(_bg);
            _bgScore = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_big, viewport.Width * 0.365f, viewport.Height * 0.32f, 0, 75, 0, 75);
            _bgScore.Alpha = 0.7f;
            AddChild(_bgScore);
            _topPositionBG = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_medium, viewport.Width * 0.39f, viewport.Height * 0.14f, 0, 35, 0, 35);
            AddChild(_topPositionBG);
            _lastPositionBG = new NineSliceSprite("Menus/assets/png/" + Assets.tle.bg_skew_medium, viewport.Width * 0.375f, viewport.Height * 0.14f, 0, 35, 0, 35);
            AddChild(_lastPositionBG);
            
            // Shared width for the three centred value texts; their X is never set, so they centre
            // within this width from the container origin.
            int valueW = 500;

            _yourTimeContainer = new Sprite();
            AddChild(_yourTimeContainer);
            _yourTimeLabel = new TextBase();
            _yourTimeLabel.Name = "_yourTimeLabel";
            _yourTimeLabel.FontSize = 48;
            _yourTimeLabel.Width = 700;
            _yourTimeLabel.TextColor32 = Color32.White;
            _yourTimeLabel.Align = TextFormatAlign.Left;
            _yourTimeLabel.MouseEnabled = false;
            _yourTimeLabel.Text = "YOUR TIME";
            _yourTimeContainer.AddChild(_yourTimeLabel);
            _yourTimeValue = new UserInterface.Controls.TextBase();
            _yourTimeValue.Name = "_yourTimeValue";
            _yourTimeValue.FontSize = 60;
            _yourTimeValue.Width = valueW;
            _yourTimeValue.TextColor32 = Color32.White;
            _yourTimeValue.Align = TextFormatAlign.Center;
            _yourTimeValue.MouseEnabled = false;
            _yourTimeValue.Text = "00:00:00";
            _yourTimeContainer.AddChild(_yourTimeValue);

            _opponentTimeContainer = new Sprite();
            AddChild(_opponentTimeContainer);
            _opponentTimeLabel = new TextBase();
            _opponentTimeLabel.Name = "_opponentTimeLabel";
            _opponentTimeLabel.FontSize = 48;
            _opponentTimeLabel.Width = 700;
            _opponentTimeLabel.TextColor32 = Color32.White;
            _opponentTimeLabel.Align = TextFormatAlign.Left;
            _opponentTimeLabel.MouseEnabled = false;
            _opponentTimeLabel.Text = "OPPONENT TIME";
            _opponentTimeContainer.AddChild(_opponentTimeLabel);
            _opponentTimeValue = new UserInterface.Controls.TextBase();
            _opponentTimeValue.Name = "_opponentTimevalue";
            _opponentTimeValue.FontSize = 60;
            _opponentTimeValue.Width = valueW;
            _opponentTimeValue.TextColor32 = Color32.White;
            _opponentTimeValue.Align = TextFormatAlign.Center;
            _opponentTimeValue.MouseEnabled = false;
            _opponentTimeValue.Text = "00:00:00";
            _opponentTimeContainer.AddChild(_opponentTimeValue);

            _bestLapTimeContainer = new Sprite();
            AddChild(_bestLapTimeContainer);
            _bestLapTimeLabel = new TextBase();
            _bestLapTimeLabel.Name = "_bestLapTimeLabel";
            _bestLapTimeLabel.FontSize = 48;
            _bestLapTimeLabel.Width = 700;
            _bestLapTimeLabel.TextColor32 = Color32.White;
            _bestLapTimeLabel.Align = TextFormatAlign.Left;
            _bestLapTimeLabel.MouseEnabled = false;
            _bestLapTimeLabel.Text = "Best lap time";
            _bestLapTimeContainer.AddChild(_bestLapTimeLabel);
            _bestLapTimeValue = new UserInterface.Controls.TextBase();
            _bestLapTimeValue.Name = "_bestLapTimeValue";
            _bestLapTimeValue.FontSize = 60;
            _bestLapTimeValue.Width = valueW;
            _bestLapTimeValue.TextColor32 = Color32.White;
            _bestLapTimeValue.Align = TextFormatAlign.Center;
            _bestLapTimeValue.MouseEnabled = false;
            _bestLapTimeValue.Text = "00:00:00";
            _bestLapTimeContainer.AddChild(_bestLapTimeValue);

            _trophyAmount = new UserInterface.Controls.TextBase();
            _trophyAmount.Name = "_trophyAmount";
            _trophyAmount.FontSize = 200;
            _trophyAmount.Width = _bg.Width;
            Color32 c;
            Color32.TryParseHex("fff08e", out c);
            _trophyAmount.TextColor32 = c;
            _trophyAmount.Align = TextFormatAlign.Left;
            _trophyAmount.MouseEnabled = false;
            _trophyAmount.Text = @"0";
            AddChild(_trophyAmount);

            Color32 c2;
            Color32.TryParseHex("9e4c11", out c2);
            GlowFilter gf = new GlowFilter(c2, 6, 6, 2f);
            gf.Strength = 2;
            gf.BlurX = 20;
            gf.BlurY = 20;
            _trophyAmount.Filters = new Filter[]
            {
                gf
            };

            _trophyIco = new BitmapBase();
            _trophyIco.Img = Assets.tle.img_trophy_gold;
            _trophyIco.Height = _bgScore.Height * 0.45f;
            // Setting Height scales the image vertically; copying ScaleY onto ScaleX keeps its
            // proportions.
            _trophyIco.ScaleX = _trophyIco.ScaleY;
            AddChild(_trophyIco);

            // Only the fixed parts are placed here; the player and opponent rows are placed later
            // in HandlePosition, because their row depends on the race result.
            AlignAssets();
        }
        /// <summary>
        /// Runs only from Init, so all positions are computed once.
        /// </summary>
        void AlignAssets() 
        {
            var viewport = LocalViewport;
            _bg.X = viewport.X - viewport.Width * 0.13f;
            // _bg was built with the viewport's full height, so this centring comes out as 0.
            _bg.Y = (viewport.Height - _bg.Height) * 0.5f;

            _bgScore.X = viewport.X - viewport.Width * 0.05f;
            _bgScore.Y = viewport.Height * 0.05f;

            _topPositionBG.X = viewport.X - viewport.Width * 0.055f;
            // The first result row starts 100 below the score box; the second row is stacked
            // directly under it.
            _topPositionBG.Y = _bgScore.Y + _bgScore.Height + 100;
            _lastPositionBG.X = viewport.X - viewport.Width * 0.055f;
            _lastPositionBG.Y = _topPositionBG.Y + _topPositionBG.Height;
            
            _bestLapTimeLabel.X = 15;
            // The best-lap row always sits below both result rows, with a gap of 1.8% of the
            // viewport height.
            _bestLapTimeLabel.Y = _lastPositionBG.Y + _lastPositionBG.Height + viewport.Height * 0.018f;
            _bestLapTimeValue.Y = _bestLapTimeLabel.Y + _bestLapTimeLabel.TextHeight;

            // Width of the icon, a 10 gap and the counter text, measured while the text is still
            // "0"; the group is not re-centred when the count changes.
            var iconWidth = _trophyIco.Width + 10 + _trophyAmount.TextWidth;

            _trophyAmount.Y = _bgScore.Y + _bgScore.Height * 0.5f - _trophyAmount.TextHeight * 0.5f;
            // The icon is centred on the counter's box midpoint, while the counter itself is
            // centred on the score box by its text height.
            _trophyIco.Y = _trophyAmount.Y + _trophyAmount.Height * 0.5f - _trophyIco.Height * 0.5f;

            // Centres the icon-plus-number group in the score box. For example, a box at X 0 with
            // width 700, icon 120 and text 100 gives a group of 230, icon at 235 and number at
            // 365.
            _trophyIco.X = _bgScore.X + (_bgScore.Width - iconWidth) * 0.5f;
            _trophyAmount.X = _trophyIco.X + _trophyIco.Width + 10;
        }
    }
}
