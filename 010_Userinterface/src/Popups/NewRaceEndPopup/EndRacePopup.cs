/*
 * Runs the end-of-race popup: it reads the race-end arguments, works out which trophy rewards are
 * newly earned, fills the result, time and rewards boxes, slides them in, and records a
 * "racingCompletion" analytics event. ElementsSetup builds the fixed children first; Show then
 * creates the replay button, fills content and starts the opening animation. The rewards box
 * reports back through UpdateCoins, UpdateTrophies and ShowBluePrint, and the last of these
 * reveals the continue button and enables replay. Hide and HideToReplay both stop the running
 * tweens; the first then raises OnQuit and the second OnReplay. The nested CurrencyDisplayerView
 * is the animated counter used for trophies and race coins.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.VSS;
using Newtonsoft.Json;
using System;
using System.Linq;
using Game;
using Game.Data;
using Game.Components;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.PlayerProfile;
using Game.Data.Generic.Cells;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Data.Generic;
using Game.Tutorial;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.DeltaDNA;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Popups.RaceEndPopup;
using UserInterface.Utilities;
using UserInterface.Widgets;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using static Game.Components.Gameplay.MiniGames.racing.RacingProgression;
using System;
using System.Linq;
using Ixtarex.Aspects;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.NewRaceEndPopup
{
    using Race = Game.Data.Race;
    /// <summary>
    /// The popup's life runs ElementsSetup, then Show, then rewards-box callbacks, then Hide or
    /// HideToReplay; Show reads children that ElementsSetup creates, so that order is required.
    /// </summary>
    [Aspect]
    class EndRacePopup : PopupBase
    {
        /// <summary>
        /// A counter badge: a dark skewed bubble, an oversized currency icon on the left and a
        /// right-aligned number. It animates count-ups by tweening its Amount property rather than
        /// setting the text directly.
        /// </summary>
        public class CurrencyDisplayerView : Control
        {
            /// <summary>
            /// Every tween step goes through this setter, so the text follows the animation.
            /// Math.Round uses banker's rounding by default, so 2.5 shows as "2" and 3.5 as "4".
            /// </summary>
            public float Amount {
                get => _amount;
                set {
                    _amount = value;
                    txt_count.Text = Math.Round(_amount).ToString();
                }
            }
            private float _amount = 0;
            private float _width;
            private float _height;
            private TextBase txt_count;
            private BitmapBase currency_img;
            private SkewedMask dark_bg_bubble;
            /// <summary>
            /// The icon's resting scale after it is sized in Init; Bump pops the icon to this value
            /// plus 0.2 and tweens it back.
            /// </summary>
            private float _icoScale;
            /// <summary>
            /// Kept only so StopSound can end the loop that SetText started on the same audio
            /// component.
            /// </summary>
            private AudioGlobalActorComponent _audioGlobalActor;

            public CurrencyDisplayerView(float width, float height, string currencyIco)
            {
                _width = width;
                _height = height;
                Init(currencyIco);
            }
            private void Init(string currencyIco)
            {
                AnchorBounds = new Rectangle(0, 0, _width, _height);
                dark_bg_bubble = new SkewedMask(_width, _height, 12f, false);
                dark_bg_bubble.Name = "dark_bg_bubble";

                UserInterface.Utilities.Colorize.Tint(dark_bg_bubble, 0x172A45);
                AddChild(dark_bg_bubble);

                txt_count = new TextBase();
                txt_count.Name = "txt_count";
                txt_count.Width = dark_bg_bubble.Width;
                // The text field is as wide as the bubble, and the -20 shift keeps right-aligned
                // digits 20 px inside the bubble's right edge.
                txt_count.X = -20;
                txt_count.FontName = Constants.RAJDHANI_SEMIBOLD;
                txt_count.TextColor = 0xB8F1FF;
                txt_count.Filters = TextColors.LightBlueShadow;
                txt_count.FontSize = 40;
                // Placeholder digits give the field a measurable TextHeight, which AlignAsset
                // needs to centre the text vertically.
                txt_count.Text = "0000";
                txt_count.Align = TextFormatAlign.Right;
                AddChild(txt_count);

                currency_img = new BitmapBase();
                currency_img.Name = "mc_img";
                currency_img.Img = currencyIco;
                // The icon is 1.5 times the bubble height (52 px becomes 78 px), so it overhangs
                // the bubble; copying ScaleY into ScaleX keeps its aspect ratio.
                currency_img.Height = _height * 1.5f;
                currency_img.ScaleX = currency_img.ScaleY;
                // Captured after the height-driven scaling so Bump returns the icon to this fitted
                // size and not to 1.
                _icoScale = currency_img.ScaleX;
                currency_img.Center();
                currency_img.X = 10;
                currency_img.Y = dark_bg_bubble.Y + dark_bg_bubble.Height * 0.5f;
                AddChild(currency_img);
                // The counter is display-only, so input is disabled on it and all its children.
                MouseEnabled = false;
                MouseChildren = false;

                AlignAsset();
            }

            /// <summary>
            /// Called at the end of Init and again from SetText, so text and icon are re-centred
            /// after the value changes.
            /// </summary>
            private void AlignAsset()
            {
                // Center() puts the icon's origin at its middle, so X = 2 + half its width leaves
                // its left edge 2 px inside the badge.
                currency_img.X = 2 + currency_img.Width * 0.5f;
                currency_img.Y = dark_bg_bubble.Y + dark_bg_bubble.Height * 0.5f;
                // Text is centred on the bubble's mid-line: with bubble Y 0, height 52 and text
                // height 40, Y = 26 - 20 = 6.
                txt_count.Y = dark_bg_bubble.Y + dark_bg_bubble.Height * 0.5f - txt_count.TextHeight * 0.5f;
            }

            /// <summary>
            /// Tweens Amount from its current value to the given value over 1000 ms with a cubic
            /// ease-out, then bumps the icon. Only when an audio component is passed does it start
            /// the coin-gauge loop and stop it when the tween completes; without one the count-up
            /// is silent.
            /// </summary>
            public void SetText(int value, AudioGlobalActorComponent audio = null)
            {
                if (audio != null)
                {
                    _audioGlobalActor = audio;
                    _audioGlobalActor?.StartAction("Play_AE_coin_gauge_loop_start");
                    Tween.To(this, 1000.0f, new TweenProperties(new
                    {
                        Amount = value
                    }, 0, Easing.Cubic.EaseOut)
                    {
                        OnComplete = StopSound
                    }, null);
                }
                else
                {
                    Tween.To(this, 1000.0f, new TweenProperties(new
                    {
                        Amount = value
                    }, 0, Easing.Cubic.EaseOut), null);
                }
                AlignAsset();
                Bump();
            }

            /// <summary>
            /// Gives instant feedback: the icon jumps 0.2 above its resting scale and eases back
            /// over 420 ms.
            /// </summary>
            public void Bump()
            {
                currency_img.ScaleX = currency_img.ScaleY = (_icoScale + 0.2f);
                Tween.To(currency_img, 420.0f, new TweenProperties(new
                {
                    ScaleX = _icoScale,
                    ScaleY = _icoScale
                }, 0, Easing.Quartic.EaseOut), null);
            }

            /// <summary>
            /// Signature matches the tween's OnComplete callback; the null-conditional lets it run
            /// even if no audio component was stored.
            /// </summary>
            private void StopSound(object sender)
            {
                _audioGlobalActor?.StartAction("Play_AE_coin_gauge_loop_stop");
            }
        }
        /// <summary>
        /// Show sets this from the popup data; Hide clears it, and CreateKeyCurrencyButton reads
        /// it, so that method needs Show to have assigned it first.
        /// </summary>
        private RaceEndPopup.RaceEndPopupArgs _data;
        private Rectangle _stageBounds;
        private RectangleSprite _blocker;
        private EndRaceResultBox _resultBox;
        private EndRaceTimeBox _timeBox;
        private EndRaceRewardsBox _rewardsBox;
        private SkewedMask _failedDescBg;
        private CurrencyDisplayerView _trophyAmount;
        private CurrencyDisplayerView _raceCoinsAmount;
        private FancyButton _replayButton;
        private FancyButton _continueButton;
        private TextBase _failedDescTitle;
        private TextBase _failedDescLabel;
        private EndRaceBluePrintRewardView _bluePrintReward;
        private Game.Components.Gameplay.MiniGames.racing.RacingProgression _racingProgression;
        private RacingProgression.RaceProg _raceProgress;
        private RaceChapter _chapter;
        private Race _race;
        private PlayerProgressionComponent.CarInfo _carInfos;
        /// <summary>
        /// Raised by HideToReplay when a new run of the same race is launched.
        /// </summary>
        public Action OnReplay;
        private TweenSequence _openAnimationSequence;
        /// <summary>
        /// Raised by Hide when the player leaves the popup through continue or back.
        /// </summary>
        public Action OnQuit;
        private Tween _openBluePrintTween;
        private AudioGlobalActorComponent _audioGlobalActorComponent;
        /// <summary>
        /// Cleared in Show when the inventory cannot cover the replay cost; ShowBluePrintView
        /// checks it before enabling the replay button.
        /// </summary>
        private bool _canAfford = true;

        public EndRacePopup()
        {
        }

        /// <summary>
        /// A back press first closes the blueprint overlay if it is showing, and only a second
        /// press hides the popup.
        /// </summary>
        public void OnBackButton()
        {
            if(_bluePrintReward.Visible)
            { 
                _bluePrintReward.Visible = false;
                return;
            }
            Hide();
        }
        public override void Show(PopupData data)
        {
            base.Show(data);
            Stage.StageResized += OnResize;
            // The popup data must carry a RaceEndPopupArgs; the `as` cast gives null for any other
            // type, and the next line dereferences the result.
            _data = data.Data as RaceEndPopup.RaceEndPopupArgs;
            _race = _data.config.Race;
            // The replay button is built here, not in ElementsSetup, because
            // CreateKeyCurrencyButton reads _data.Race.EntryCost and _data has only just been set.
            _replayButton = CreateKeyCurrencyButton(400, 70, $"Menus/assets/png/{common.btn_generique}", "menu.REPLAY".LocString().ToLocalUpper(), 35, 0x0F2844u, TextFormatAlign.Left, tokens.token_currency_keys, 0, 0, darkenStrength: 50, desaturate: false);
            _replayButton.HAnchor = HorizontalAnchor.RIGHT;
            _replayButton.VAnchor = VerticalAnchor.BOTTOM;
            // The replay button is offset by the continue button's width plus 10, so it needs
            // _continueButton from ElementsSetup to exist already.
            _replayButton.Padding = new Borders(0,_continueButton.AnchorBounds.Width + 10, 64, 0);
            _replayButton.onClick += OnClickReplay;
            AddChildAt(_replayButton, _continueButton);
            // Neither button can be used yet; ShowBluePrintView unlocks them once the rewards box
            // has finished its sequence.
            _replayButton.interactable = false;
            _continueButton.Visible = false;
            _racingProgression = GameExt.GetRacingProgression(Ixtarex.Engine.GameApplication.Instance.World);
            _audioGlobalActorComponent = Stage.World.GetGlobalComponent<AudioGlobalActorComponent>();

            _chapter = _data.config.Chapter;
            _carInfos = _data.config.cars;

            // With no chapter or race, nothing below runs: the boxes stay empty, no animation
            // plays and the continue button stays hidden.
            if (_chapter != null && _race != null)
            {
                RacingProgression.RaceChapterProg chapteProgress = _racingProgression.GetRaceProgression(_chapter);
                // A missing chapter progress leaves _raceProgress null, and the trophy checks
                // below treat that as "no trophy held yet".
                _raceProgress = chapteProgress?.GetRaceProgress(_race.Index);
                RacingProgression.RaceTrackProg trackProgress = _racingProgression.GetTrackProgression(_race);

                // costtoUnlockRace is reused as a scratch table holding each trophy tier's rewards
                // in turn, while reward gathers the total used for analytics.
                BaseTokenTable costtoUnlockRace = new();
                BaseTokenTable reward = new();
                int nbTrophies = 0;

                // If the chapter has no trophy entries, reward stays empty and nbTrophies stays 0.
                if (_chapter.TrophiesList.Any())
                {
                    // A tier counts only if this run earned it and the saved progress does not
                    // already hold it. For example, if gold was earned before and this run's flags
                    // hold gold and silver, only the silver rewards are added and nbTrophies ends
                    // at 1.
                    if (_data.trophies.HasFlag(RacingProgression.RaceProg.RaceTrophy.Gold) && (_raceProgress == null || _raceProgress.HasGold == false))
                    {
                        costtoUnlockRace = _chapter.TrophiesList[_race.Index].GetRewards(_chapter, _race, RacingProgression.RaceProg.RaceTrophy.Gold);
                        foreach (var b in costtoUnlockRace)
                        {
                            reward.Add(b.Token, b.Amount);

                            if (Token.EType.Blueprint.Equals(b.Token.Type))
                            {
                                // Tiers are handled gold, then silver, then bronze, so when
                                // several tiers carry a blueprint the bronze one is passed to the
                                // view last.
                                _bluePrintReward.SetContent(b);
                            }
                        }
                        nbTrophies += 1;
                    }
                    if (_data.trophies.HasFlag(RacingProgression.RaceProg.RaceTrophy.Silver) && (_raceProgress == null || _raceProgress.HasSilver == false))
                    {
                        costtoUnlockRace = _chapter.TrophiesList[_race.Index].GetRewards(_chapter, _race, RacingProgression.RaceProg.RaceTrophy.Silver);
                        foreach (var b in costtoUnlockRace)
                        {
                            reward.Add(b.Token, b.Amount);
                            if (Token.EType.Blueprint.Equals(b.Token.Type))
                            {
                                _bluePrintReward.SetContent(b);
                            }
                        }
                        nbTrophies += 1;
                    }
                    if (_data.trophies.HasFlag(RacingProgression.RaceProg.RaceTrophy.Bronze) && (_raceProgress == null || _raceProgress.HasBronze == false))
                    {
                        costtoUnlockRace = _chapter.TrophiesList[_race.Index].GetRewards(_chapter, _race, RacingProgression.RaceProg.RaceTrophy.Bronze);
                        foreach (var b in costtoUnlockRace)
                        {
                            reward.Add(b.Token, b.Amount);

                            if (Token.EType.Blueprint.Equals(b.Token.Type))
                            {
                                _bluePrintReward.SetContent(b);
                            }
                        }
                        nbTrophies += 1;
                    }
                    //always give finish checkered flag reward
                    costtoUnlockRace = _chapter.TrophiesList[_race.Index].GetRewards(_chapter, _race, RacingProgression.RaceProg.RaceTrophy.Completition, _chapter.Type == ChapterType.Trials ? _racingProgression.__CurrentRacingConfig : null);
                    foreach (var b in costtoUnlockRace)
                    {
                        // The player XP token is left out of reward, so it never shows up in the
                        // tracked reward values.
                        if (b.Token.ID != "playerxp_xp")
                        {
                            reward.Add(b.Token, b.Amount);
                        }
                    }
                }
                _resultBox.SetContent(_data.PathCompletedsArg, _data.Race);
                // Ticking-clock races fill the time box from this race's progress; every other
                // mode uses the track's progress.
                if(_data.raceManager.RacingModeRules.racingMode == RacingMode.TickingClock)
                {
                    _timeBox.SetContentTickingClock(_data.PathCompletedsArg, _raceProgress);
                }
                else
                {
                    _timeBox.SetContent(_data.PathCompletedsArg, trackProgress);
                }
                _rewardsBox.SetContent(_chapter, _race, _data.trophies, _raceProgress);

                // Both counters were set to 0 in ElementsSetup, so this starts a count-up to the
                // current totals; only the race-coin counter plays the gauge sound.
                _trophyAmount.SetText(_racingProgression.GetNbTrophies());
                _raceCoinsAmount.SetText(ProfileComponentsExtension.GetInventoryProfile(GameDll.World).GetToken(Constants.BLUEPRINT_CURRENCY), _audioGlobalActorComponent);

                // Read before CollectRaceReward runs, so any unlock caused by that call is not
                // reflected in the replayFlag sent to analytics.
                int lastRaceIndexUnlocked = _racingProgression.GetLastRaceIndexUnlocked(_chapter.RaceChapterID);
                _racingProgression.CollectRaceReward(0);
                //set race info
                var raceInformations = _data.raceManager.RaceInformations;
                // The race information is passed by ref, and the same variable then goes to
                // TrackingRacingResult, so any update made by GetCostForRace is what gets tracked.
                var costToUnlockRace = _racingProgression.GetCostForRace(ref raceInformations);

                var inventory = GameExt.GetInventory(Ixtarex.Engine.GameApplication.Instance.World);
                
                TrackingRacingResult(_data, costToUnlockRace, reward, nbTrophies, _racingProgression, lastRaceIndexUnlocked, ref raceInformations);

                _replayButton.interactable = false;
                // If the entry cost cannot be withdrawn, replay stays disabled for good, because
                // ShowBluePrintView only enables it when _canAfford is true.
                if (!inventory.CanWithdraw(costToUnlockRace))
                {
                    _canAfford = false;
                    _replayButton.MouseEnabled = _replayButton.MouseChildren = _replayButton.interactable = false;
                }
                _replayButton.Visible = CanReplay();
                // Gives the rewards box stage coordinates at each counter's left edge, at half its
                // height.
                _rewardsBox.TrophyPosition = LocalToGlobal(new Vector2(_trophyAmount.X, _trophyAmount.Y + _trophyAmount.AnchorBounds.Height * 0.5f));
                _rewardsBox.CoinPosition = LocalToGlobal(new Vector2(_raceCoinsAmount.X, _raceCoinsAmount.Y + _raceCoinsAmount.AnchorBounds.Height * 0.5f));
                // These callbacks keep the counters in step with the rewards box and end its
                // sequence by revealing the blueprint view.
                _rewardsBox.UpdateCoins += UpdateRaceCoins;
                _rewardsBox.UpdateTrophies += UpdateRaceTrophies;
                _rewardsBox.ShowBluePrint += ShowBluePrintView;
                StartAnimation();
            }
        }

        /// <summary>
        /// Builds one "racingCompletion" event from the race manager, the player car controller,
        /// the rewards gathered in Show and the inventory, then records it.
        /// </summary>
        private void TrackingRacingResult(RaceEndPopup.RaceEndPopupArgs data, BaseTokenTable costToUnlockRace, BaseTokenTable reward, int nbTrophies, RacingProgression racingProgression, int lastRaceUnlocked, ref Tuple<RaceChapter, RacingProgression.RaceChapterProg, Race> raceinfos)
        {
            // Analytics are only sent for the permanent races; other access modes send
            // no event.
            if (data.raceManager.RacingModeRules.racingAccess == RacingAccess.Permanent)
            {
                //check for racing completion
                var playerFinishRank = _data.PathCompletedsArg.Position;
                // In ticking-clock mode the rank is derived from time instead of the finish
                // position.
                if (_data.raceManager.RacingModeRules.racingMode == RacingMode.TickingClock && raceinfos.Item3 != null)
                {
                    //compare time to ticking clock conditions
                    var playertiming = _data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault() / 1000;
                    // The time in seconds is checked against the gold threshold first, then
                    // silver, then bronze. With Gold 60, Silver 45, Bronze 30 and a time of 50,
                    // the gold check fails and the silver check passes, so the rank is Silver;
                    // below all three thresholds the rank is 0.
                    playerFinishRank = playertiming >= raceinfos.Item3.ListTrophyConditions.Gold ? (int)RacingProgression.RacingPosition.Gold :
                        playertiming >= raceinfos.Item3.ListTrophyConditions.Silver ? (int)RacingProgression.RacingPosition.Silver :
                        playertiming >= raceinfos.Item3.ListTrophyConditions.Bronze ? (int)RacingProgression.RacingPosition.Bronze : 0;
                }
                

                // The `as` cast gives null unless the DDNA instance is a GameDDNAComponent.
                var ddna = DDNA.Instance as GameDDNAComponent;
                var blueprint = ProfileComponentsExtension.GetInventoryProfile(GameDll.World)?.GetToken(Constants.BLUEPRINT_CURRENCY);
                var playerCarController = data.raceManager.GetPlayerCarController();
                // researchpointsAmount and the blueprint fields use the first matching token in
                // reward, or 0 and "" if there is none. replayFlag is 1 when the last unlocked
                // index is past this race; for example, unlocked 5 and race 3 give 1. playerTime
                // and aiTime switch sources by mode. autoDriveTime is the share of progress made
                // on autopilot, set to 0 when total progress is 0 so nothing is divided by zero.
                var racingCompletedDN = new GameEvent("racingCompletion")
                .AddPlayerProgress(ProfileComponentsExtension.GetPlayerProfile(Stage.World))
                .AddParam("playerCarID", playerCarController.CarId)
                .AddParam("racetrackID", data.raceManager.RaceInformations.Item3.TrackID.Data.Id)
                .AddParam("raceChapter", data.raceManager.RaceInformations.Item1.RaceChapterID)
                .AddParam("raceNumber", data.raceManager.RaceInformations.Item3.Index)
                .AddParam("raceStatus", 1)
                .AddParam("raceMode", data.raceManager.RacingModeRules.racingMode.ToString())
                .AddParam("carRank", playerCarController.CarInfo.Rank)
                .AddParam("carTier", playerCarController.CarInfo.Tier)
                .AddParam("numberofLaps", data.raceManager.RacingModeRules.nbLap)
                .AddParam("playerBestLapTime", playerCarController.BestTimeInMilliseconds)

                .AddParam("trophyEarned", nbTrophies)
                .AddParam("researchpointsAmount", reward.Where((tok) => tok.Token.Type == Token.EType.Currency).FirstOrDefault()?.Amount ?? 0)
                .AddParam("replayFlag", lastRaceUnlocked > data.raceManager.RaceInformations.Item3.Index ? 1 : 0)

                .AddParam("raceEntry", costToUnlockRace.FirstOrDefault()?.Amount ?? 0)
                .AddParam("blueprintName", reward.Where((tok) => tok.Token.Type == Token.EType.Blueprint).FirstOrDefault()?.Token.ID ?? "")
                .AddParam("blueprintAmount", reward.Where((tok) => tok.Token.Type == Token.EType.Blueprint).FirstOrDefault()?.Amount ?? 0)
                .AddParam("researchpointBalance", blueprint ?? 0)
                .AddParam("playerFinishRank", playerFinishRank)

                .AddParam("carPR", GameMath.RoundInt(playerCarController.CarInfo.Stats.ToPowerRating()))

                .AddParam("playerTime", data.raceManager.RacingModeRules.racingMode != RacingMode.TickingClock ? _data.PathCompletedsArg.TotalTimeInMilliseconds : _data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault())
                .AddParam("aiTime", data.raceManager.RacingModeRules.racingMode != RacingMode.TickingClock ? _data.PathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault() : 0)
                .AddParam("offRoadTracker", playerCarController.OffRoadTracker?.WithMaxLength(510))
                .AddParam("autoDriveTime", playerCarController.CurrentTotalProgress > 0 ? playerCarController.TotalProgressWithAutoPilotActived / playerCarController.CurrentTotalProgress : 0);
                // Skill fields are only added when a skill component exists; the change is the
                // current score minus the previous one.
                var skillTier = GameExt.GetSkillComponent(Ixtarex.Engine.GameApplication.Instance.World);
                if (skillTier != null)
                {
                    racingCompletedDN.AddParam("skillLevel", skillTier.skillScore);
                    racingCompletedDN.AddParam("skillLevelChange", skillTier.skillScore - skillTier.previousSkillScore);
                    racingCompletedDN.AddParam("skillLevelTime", skillTier.Time);
                }
                ddna.RecordEvent(racingCompletedDN);
            }
        }

        /// <summary>
        /// Raised by the rewards box at the end of its sequence. It shows continue and, if the cost
        /// is affordable, enables replay, then fades the blueprint overlay in over 500 ms and calls
        /// its Animate. When no blueprint was won, the buttons are still unlocked but the overlay
        /// stays hidden.
        /// </summary>
        private void ShowBluePrintView()
        {
            _continueButton.Visible = true;
            if (_canAfford)
            {
                _replayButton.interactable = true;
            }
            if (_bluePrintReward.HasBluePrint == false)
                return;
            _bluePrintReward.Alpha = 0;
            _bluePrintReward.Visible = true;
            _openBluePrintTween = new Tween(_bluePrintReward, 500, new TweenProperties(new
            {
                Alpha = 1
            }, 0, Easing.Cubic.EaseOut)
            {
                OnComplete = _bluePrintReward.Animate
            }, null, null);
            _openBluePrintTween.Play();
        }

        /// <summary>
        /// Invoked by the rewards box so the trophy counter counts up to the current total.
        /// </summary>
        private void UpdateRaceTrophies()
        {
            _trophyAmount.SetText(_racingProgression.GetNbTrophies());
        }
        /// <summary>
        /// Invoked by the rewards box; re-reads the race-coin balance and counts up with the gauge
        /// sound.
        /// </summary>
        private void UpdateRaceCoins()
        {
            _raceCoinsAmount.SetText(ProfileComponentsExtension.GetInventoryProfile(GameDll.World).GetToken(Constants.BLUEPRINT_CURRENCY), _audioGlobalActorComponent);

        }

        /// <summary>
        /// Saves each box's laid-out position, moves the box off-screen, and queues tweens that
        /// bring it back. The result box enters from the left, the time box drops from above while
        /// fading in, and the rewards box slides in from the right while fading in. Each tween's
        /// OnStart plays that box's whoosh and its OnComplete runs the box's own Animate.
        /// </summary>
        private void StartAnimation()
        {
            // Base duration in ms; the rewards box uses twice this value, so its tween lasts 1000
            // ms against 500 ms for the other two.
            int stagger = 500;

            var box1X = _resultBox.X;
            _resultBox.X = -_resultBox.Width;

            var box2Y = _timeBox.Y;
            _timeBox.Y = -_timeBox.Height;
            _timeBox.Alpha = 0;

            _rewardsBox.Alpha = 0;
            var box3X = _rewardsBox.X;
            // Starts the rewards box one anchor width beyond the stage's right edge, so it is
            // fully off-screen before sliding in.
            _rewardsBox.X = _stageBounds.X + _stageBounds.Width + _rewardsBox.AnchorBounds.Width;

            _openAnimationSequence = new TweenSequence();
            _openAnimationSequence.Add(new Tween(_resultBox, stagger, new TweenProperties(new
            {
                X = box1X
            }, stagger - 20, Easing.Elastic.EaseOut)
            {
                OnComplete = _resultBox.Animate,
                OnStart = _resultBox.PlayWhoosh
            }, null, null));

            _openAnimationSequence.Add(new Tween(_timeBox, stagger, new TweenProperties(new
            {
                Alpha = 1f,
                Y = box2Y
            }, stagger, Easing.Cubic.EaseIn)
            {
                OnComplete = _timeBox.Animate,
                OnStart = _timeBox.PlayWhoosh
            }, null, null));

            _openAnimationSequence.Add(new Tween(_rewardsBox, stagger * 2, new TweenProperties(new
            {
                Alpha = 1f,
                X = box3X
            }, stagger * 2 - 20, Easing.Elastic.EaseOut)
            {
                OnComplete = _rewardsBox.Animate,
                OnStart = _rewardsBox.PlayWhoosh
            }, null, null));

            _openAnimationSequence.Play();
        }

        /// <summary>
        /// Builds the children that stay for the popup's life; Show depends on _continueButton and
        /// the boxes created here.
        /// </summary>
        protected override void ElementsSetup()
        {
            base.ElementsSetup();

            _stageBounds = LocalViewport;
            var insets = Ixtarex.Engine.PlatformInfo.SafeArea;
            // Narrows the layout bounds by the platform safe-area insets at the top, right and
            // bottom.
            AnchorBounds = new Rectangle(_stageBounds.X, _stageBounds.Y + insets.Top, _stageBounds.Width - insets.Right, _stageBounds.Height - insets.Bottom);

            // Covers the full stage behind the popup; its alpha is just above zero, so it is
            // effectively invisible without being fully transparent.
            _blocker = new RectangleSprite(_stageBounds, Color32.Black, Color32.Black, 1, -1, -1);
            _blocker.Alpha = 0.00001f;
            _blocker.VAnchor = VerticalAnchor.Stretch;
            _blocker.HAnchor = HorizontalAnchor.STRETCH;
            AddChild(_blocker);

            _resultBox = new EndRaceResultBox();
            _resultBox.AnchorReference = AnchorReference.Parent;
            _resultBox.HAnchor = HorizontalAnchor.LEFT;
            _resultBox.VAnchor = VerticalAnchor.TOP;
            AddChild(_resultBox);

            _timeBox = new EndRaceTimeBox();
            _timeBox.HAnchor = HorizontalAnchor.RIGHT;
            _timeBox.VAnchor = VerticalAnchor.TOP;
            AddChild(_timeBox);

            _rewardsBox = new EndRaceRewardsBox();
            _rewardsBox.AnchorReference = AnchorReference.Parent;
            _rewardsBox.HAnchor = HorizontalAnchor.RIGHT;
            _rewardsBox.VAnchor = VerticalAnchor.TOP;
            // The rewards box is pushed down by the time box height plus 8% of the stage height;
            // on a 1080 px stage with a 120 px time box that is 120 + 86.4 = 206.4.
            _rewardsBox.Padding = new Borders(_timeBox.AnchorBounds.Height + _stageBounds.Height * 0.08f);
            AddChild(_rewardsBox);


            // Both counters are 250×52 and start at 0 so Show can count up from zero; they differ
            // only in the last Borders value (90 against 420), which places them apart.
            _trophyAmount = new CurrencyDisplayerView(250, 52, $"Menus/assets/png/{tle.img_trophy_gold}");
            _trophyAmount.SetText(0);
            _trophyAmount.AnchorReference = AnchorReference.Parent;
            _trophyAmount.HAnchor = HorizontalAnchor.LEFT;
            _trophyAmount.VAnchor = VerticalAnchor.BOTTOM;
            _trophyAmount.Padding = new Borders(0, 0, 64, 90);
            AddChild(_trophyAmount);

            _raceCoinsAmount = new CurrencyDisplayerView(250, 52, $"Menus/assets/png/{tokens.token_currency_bpcurrency}");
            _raceCoinsAmount.SetText(0);
            _raceCoinsAmount.AnchorReference = AnchorReference.Parent;
            _raceCoinsAmount.HAnchor = HorizontalAnchor.LEFT;
            _raceCoinsAmount.VAnchor = VerticalAnchor.BOTTOM;
            _raceCoinsAmount.Padding = new Borders(0, 0, 64, 420);
            AddChild(_raceCoinsAmount);

            // OnClick hides the popup; the button stays hidden until ShowBluePrintView.
            _continueButton = MenuUtils.CreateNineSliceButton(400.0f, 70.0f, $"Menus/assets/png/{common.btn_generique_green}", "menu.CONTINUE".LocString().ToLocalUpper(), 40, 0);
            _continueButton.HAnchor = HorizontalAnchor.RIGHT;
            _continueButton.VAnchor = VerticalAnchor.BOTTOM;
            _continueButton.Padding = new Borders(0, 0, 64);
            _continueButton.onClick += OnClick;
            AddChild(_continueButton);

            // A full-stage overlay, hidden until ShowBluePrintView; OnResize keeps its size in
            // step with the stage.
            _bluePrintReward = new EndRaceBluePrintRewardView(_stageBounds.Width, _stageBounds.Height);
            _bluePrintReward.HAnchor = HorizontalAnchor.LEFT;
            _bluePrintReward.VAnchor = VerticalAnchor.TOP;
            _bluePrintReward.Visible = false;
            AddChild(_bluePrintReward);
        }

        /// <summary>
        /// Replay is hidden while the "TUT_RACECAREER_RACE_1" tutorial runs. Otherwise, a
        /// non-tournament chapter gives true, a tournament with no saved progress gives true, and a
        /// tournament with progress gives true only if gold is not yet held. So only tournament
        /// races already won with gold hide replay.
        /// </summary>
        private bool CanReplay()
        {
            var tutorialComponent = Root.Stage.World.GetGlobalComponent<TutorialComponent>();
            bool result = !tutorialComponent.IsRunning("TUT_RACECAREER_RACE_1", TutorialComponent.TutoFlags.NoneFlag);
            if (result)
            {
                result = !(_chapter.Type == ChapterType.TOURNAMENT && _raceProgress != null) || !_raceProgress.HasGold;
            }
            return result;
        }

        private void createFailedContainer()
        {
        }

        /// <summary>
        /// The handler removes itself before hiding, so a second tap during the hide cannot fire it
        /// again.
        /// </summary>
        private void OnClick()
        {
            _audioGlobalActorComponent?.StartAction("|item_0|T|5");
            _continueButton.onClick -= OnClick;
            Hide();
        }
        /// <summary>
        /// The handler is removed before the cost check, so if RelaunchRacing finds the cost
        /// unaffordable the button no longer responds.
        /// </summary>
        private void OnClickReplay()
        {
            _audioGlobalActorComponent?.StartAction("|item_0|T|5");
            _replayButton.onClick -= OnClickReplay;
            RelaunchRacing();
        }
        /// <summary>
        /// Looks up the race information and cost again at tap time. If the inventory allows the
        /// withdrawal, it closes through HideToReplay and relaunches with the same car, chapter,
        /// race index and racing mode.
        /// </summary>
        private void RelaunchRacing()
        {
            var raceInformations = _racingProgression.GetRaceInformations(_chapter.Id, _race.Index);
            BaseTokenTable costToUnlockRace = _racingProgression.GetCostForRace(ref raceInformations);
            if (_racingProgression.Inventory.CanWithdraw(costToUnlockRace, true))
            {
                if (_racingProgression != null)
                {
                    HideToReplay();
                    var config = new RacingProgression.RacingConfig();
                    config.carId = _carInfos.Data.CarID;
                    config.chapterId = _chapter.RaceChapterID;
                    config.raceIndex = _race.Index;
                    config.racingMode = _race.RacingMode;
                    _racingProgression.LaunchRace(config);
                }
            }
        }

        /// <summary>
        /// Undoes what Show set up (resize subscription, tweens) before raising OnQuit and dropping
        /// the race data.
        /// </summary>
        public override void Hide()
        {
            Stage.StageResized -= OnResize;
            _openAnimationSequence?.Stop();
            _openBluePrintTween?.Stop();
            OnQuit?.Invoke();
            _data = null;
            base.Hide();
            data.Data = null;
        }

        /// <summary>
        /// Unlike Hide, this raises OnReplay instead of OnQuit, and it leaves the resize
        /// subscription and _data in place.
        /// </summary>
        public void HideToReplay()
        {
            _openAnimationSequence?.Stop();
            _openBluePrintTween?.Stop();
            OnReplay?.Invoke();
            base.Hide();
        }

        /// <summary>
        /// Builds the replay button from three nine-slice sprites: normal, pressed (tinted by 20)
        /// and disabled (darkened by darkenStrength, and desaturated if asked). When the race has
        /// an entry cost, a right-hand label shows keys held minus the cost over the cost, for
        /// example 5 keys and cost 1 give "4/1", with the icon just left of it. Otherwise the main
        /// label is centred. It reads _data, so it must run after Show assigns it.
        /// </summary>
        public FancyButton CreateKeyCurrencyButton(float width, float height, string bg, string text, int fontSize = 40,
            uint textColor = 0x3A3532u, TextFormatAlign textAlign = TextFormatAlign.Center, string icon = null, float iconMargins = 0, float textMargins = 0, int darkenStrength = 50, bool desaturate = false)
        {
            var bgSprite = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            var bgSpriteDown = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            var bgSpriteDisabled = new NineSliceSprite(bg, width, height, 0, 26, 0, 26);
            if (desaturate)
            {
                UserInterface.Utilities.Colorize.Desaturate(bgSpriteDisabled);
                UserInterface.Utilities.Colorize.Tint(bgSpriteDisabled, 0, darkenStrength);
            }
            else
            {
                UserInterface.Utilities.Colorize.Tint(bgSpriteDisabled, 0, darkenStrength);
            }
            UserInterface.Utilities.Colorize.Tint(bgSpriteDown, 0, 20);
            var button = new FancyButton(bgSprite.Width, bgSprite.Height, bgSprite, bgSpriteDown, bgSpriteDisabled, 0, new FancyButton.TapAnimationParams());
            Textfield label = new Textfield();
            if (!String.IsNullOrEmpty(text))
            {
                label.FontName = UserInterface.Config.Constants.RAJDHANI_SEMIBOLD;
                label.TextColor = textColor;
                label.Align = textAlign;
                label.Name = "Label";
                label.VAlign = TextFormatVAlign.Center;
                label.FontSize = fontSize;
                label.X = 26;
                // The label starts 26 px in, and its width only subtracts textMargins, so with
                // textMargins 0 it runs 26 px past the button's right edge.
                label.Width = button.AnchorBounds.Width - textMargins * 2;
                label.Height = button.AnchorBounds.Height;
                label.AntiSpillType = AntiSpillType.None;
                label.HtmlText = text;
                button.additionalContent.AddChild(label);
            }
            if (_data.Race.EntryCost != 0)
            {
                Textfield currencyLabel = new Textfield();
                currencyLabel.FontName = UserInterface.Config.Constants.RAJDHANI_SEMIBOLD;
                currencyLabel.TextColor = textColor;
                currencyLabel.Align = TextFormatAlign.Center;
                currencyLabel.Name = "currencyLabel";
                currencyLabel.VAlign = TextFormatVAlign.Center;
                currencyLabel.FontSize = fontSize - 5;
                // On a 400 px button the cost label is 72 px wide and sits at X = 400 - 72 - 26 =
                // 302, so the icon placed below ends at 302.
                currencyLabel.Width = button.AnchorBounds.Width * 0.18f;
                currencyLabel.Height = button.AnchorBounds.Height;
                currencyLabel.AntiSpillType = AntiSpillType.None;
                int numOwned = ProfileComponentsExtension.GetInventoryProfile(GameDll.World).GetToken(Constants.CURRENCYID_KEYS) - _race.EntryCost;
                currencyLabel.HtmlText = numOwned + "/" + _race.EntryCost;
                currencyLabel.X = button.AnchorBounds.Width - currencyLabel.Width - 26;
                button.additionalContent.AddChild(currencyLabel);
                if (icon != null)
                {
                    var img = new BitmapBase(icon, false, 50, 50);
                    // With iconMargins 0 the icon fills the full 70 px height, and copying ScaleY
                    // keeps its aspect ratio.
                    img.Height = height - iconMargins * 2;
                    img.ScaleX = img.ScaleY;
                    img.X = currencyLabel.X - img.Width;
                    // Centres the icon vertically inside the button.
                    img.Y = (height - img.Height) / 2;
                    button.additionalContent.AddChild(img);
                }
            }
            else
            {
                // With no entry cost there is no cost label, so the main label is centred across
                // the button.
                label.Align = TextFormatAlign.Center;
                label.X = 0;
            }
            return button;
        }

        /// <summary>
        /// The replay button is null-checked because it is only created in Show, while the continue
        /// button and rewards box exist from ElementsSetup onward.
        /// </summary>
        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            if (_replayButton != null)
            {
                _replayButton.onClick -= OnClickReplay;
            }
            _continueButton.onClick -= OnClick;
            _rewardsBox.UpdateCoins -= UpdateRaceCoins;
            _rewardsBox.UpdateTrophies -= UpdateRaceTrophies;
        }

        /// <summary>
        /// Subscribed in Show and removed in Hide; it recomputes the safe-area bounds and resizes
        /// the blueprint overlay to the new stage size.
        /// </summary>
        private void OnResize(object sender, EventArgs e)
        {
            _stageBounds = LocalViewport;
            var insets = Ixtarex.Engine.PlatformInfo.SafeArea;
            AnchorBounds = new Rectangle(_stageBounds.X + insets.Left, _stageBounds.Y + insets.Top, _stageBounds.Width - insets.Right, _stageBounds.Height - insets.Bottom);
            _bluePrintReward.Resize(_stageBounds.Width, _stageBounds.Height);
        }
    }
}
