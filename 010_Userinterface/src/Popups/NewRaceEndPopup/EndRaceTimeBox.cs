/*
 * Shows a race result box: a tinted skewed band holding a caption and a large timer, with a record
 * line above it. The controls are built in Init once the box reaches the stage, so SetContent or
 * SetContentTickingClock, and then Animate, must come after that. The SetContent methods store the
 * time to count to and choose between a new-record line and an all-time-best line. Animate slides
 * the record line in and tweens CurrentTime from zero to the stored time; the setter rewrites the
 * timer text on every step, and a looping sound is started and stopped around the count-up.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Components;
using UserInterface.Components.Generic;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Aspects;

namespace UserInterface.Popups.NewRaceEndPopup
{
	[FastAccessProvider]
	internal partial class EndRaceTimeBox: ContainerControl
	{
		private SkewedMask _timeBg;
		private TextBase _timeDescLabel;
		private TextBase _timeLabel;
		private TextBase _recordLabel;
		/// <summary>
		/// Target value in milliseconds for the count-up in Animate; set by either SetContent
		/// method.
		/// </summary>
		private float _raceTime;
		private Ixtarex.VSS.AudioGlobalActorComponent _audioGlobalActorComponent;

        private float _currentTime;
        
        /// <summary>
        /// Tween target: each assigned value, in milliseconds, is formatted into _timeLabel right
        /// away, which is how the count-up is drawn. Assigning it before Init runs would fail
        /// because _timeLabel is still null.
        /// </summary>
        public float CurrentTime
        {
            get { return _currentTime; }
            set
            {
                _currentTime = value;
                _timeLabel.Text = TextUtilities.GetMachineTimer(Time.FromMilliseconds(value), TextUtilities.TimeType.Minutes, false);
            }
        }

		public EndRaceTimeBox()
		{
			AnchorBounds = new Rectangle(0, 0, 600, 200);
			// Building the children waits for the stage because Init needs Stage.World to find the
			// audio component.
			AddedToStage += Init;
		}

		void Init(object sender, EventArgs e)
		{
			// If the world has no such component, the field stays null and every sound call below
			// is skipped by the null-conditional.
			_audioGlobalActorComponent = Stage.World.GetGlobalComponent<Ixtarex.VSS.AudioGlobalActorComponent>();

            // 720 wide and 100 high for the 600 by 200 box, so the band overhangs the right edge.
            _timeBg = new SkewedMask(AnchorBounds.Width * 1.2f, AnchorBounds.Height / 2, 22);
            _timeBg.Tint(0x0a1c33, 1.0f);
            _timeBg.Alpha = 0.8f;
            // Moves the band down by its own height into the lower half, leaving the top half for
            // the record line.
            _timeBg.Y = _timeBg.Height;
            AddChild(_timeBg);

            _timeDescLabel = new TextBase()
            {
                Name = "_timeDescLabel",
                FontSize = 25,
                Width = AnchorBounds.Width * 0.3f,
                Height = _timeBg.Height,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xd9e9f6,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
                Text = "menu.YOUR_TIME".LocString().ToLocalUpper(),
                Multiline = false
            };
            _timeDescLabel.X = _timeBg.X + 10;
            _timeDescLabel.Y = _timeBg.Y;
            AddChild(_timeDescLabel);

            _timeLabel = new TextBase()
            {
				Name = "_timeLabel",
                FontSize = 85,
                Width = AnchorBounds.Width * 0.65f,
                Height = _timeBg.Height,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xd9e9f6,
                Filters = TextColors.LightBlueShadow,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                MouseEnabled = false,
                Text = "00:00:00",
                Multiline = false
            };
            // The timer starts right after the caption, at 10 + 180 = 190, and is 390 wide.
            _timeLabel.X = _timeDescLabel.X + _timeDescLabel.Width;
            _timeLabel.Y = _timeBg.Y;
            AddChild(_timeLabel);
            
            _recordLabel = new TextBase()
            {
				Name = "_recordLabel",
                FontSize = 50,
                Width = AnchorBounds.Width,
                Height = AnchorBounds.Height / 2,
                AntiSpillType = AntiSpillType.None,
                FontName = "rajdhani_semibold",
                TextColor = 0xfbfc84,
                Filters = new Filter[] {new GlowFilter(Color32.FromARGB(0xFFA1794C), 10, 10, 1)},
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                MouseEnabled = false,
                Text = "menu.NEW_RECORD".LocString().ToLocalUpper(),
            };
            // Parked one full width (600) to the left and invisible; Animate tweens it to X 0 and
            // Alpha 1.
            _recordLabel.X = -_recordLabel.Width;
            _recordLabel.Alpha = 0;
            _recordLabel.Multiline = false;
            AddChild(_recordLabel);
		}

		internal void SetContent(CarControllerBase.PathCompletedEventArgs pathCompletedsArg, RacingProgression.RaceTrackProg trackProgress)
		{
			_raceTime = pathCompletedsArg.TotalTimeInMilliseconds;

			_timeDescLabel.Text = "menu.YOUR_TIME".LocString().ToLocalUpper();

            // A stored best wins only when it is positive and strictly below this run: a best of
            // 60000 against a run of 62000 shows the best. With no progress, a best of 0 or an
            // equal time, the run counts as a new record.
            if (trackProgress != null && trackProgress.BestTime > 0 && trackProgress.BestTime < pathCompletedsArg.TotalTimeInMilliseconds)
            {
                Time bestTimeSpan = Time.FromMilliseconds(trackProgress.BestTime);

                _recordLabel.TextColor = 0xd9e9f6;
                _recordLabel.Filters = TextColors.LightBlueShadow;
                _recordLabel.Text = "menu.ALL_TIME_BEST".LocString().ToLocalUpper() + ": " +
                                    TextUtilities.GetMachineTimer(bestTimeSpan, TextUtilities.TimeType.Minutes, false);
            }
            else
            {
                // Restores the record styling from Init, since an earlier call may have switched
                // the label to the best-time look.
                _recordLabel.TextColor = 0xfbfc84;
                _recordLabel.Filters = new Filter[] { new GlowFilter(Color32.FromARGB(0xFFA1794C), 10, 10, 1) };
                _recordLabel.Text = "menu.NEW_RECORD".LocString().ToLocalUpper();

            }
		}

        internal void SetContentTickingClock(CarControllerBase.PathCompletedEventArgs pathCompletedsArg, RacingProgression.RaceProg raceProgress)
        {
	        // Uses the first AI time when any exist, otherwise the player's own total.
	        _raceTime = pathCompletedsArg.AIsTotalTimeInMilliseconds.Any()
					    ? pathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault()
					    : pathCompletedsArg.TotalTimeInMilliseconds;

	        _timeDescLabel.Text = "menu.REMAINING_TIME".LocString().ToLocalUpper();

			// Needs AI times: without them the else branch runs even if a stored best exists. The
			// best line shows only when the stored value is greater than the first AI time.
			if (raceProgress != null
				&& raceProgress.bestTime > 0 
				&& pathCompletedsArg.AIsTotalTimeInMilliseconds.Any() 
				&& raceProgress.bestTime > pathCompletedsArg.AIsTotalTimeInMilliseconds.FirstOrDefault())
            {
                Time bestTimeSpan = Time.FromMilliseconds(raceProgress.bestTime);

                _recordLabel.TextColor = 0xd9e9f6;
                _recordLabel.Filters = TextColors.LightBlueShadow;
                _recordLabel.Text = "menu.ALL_TIME_BEST".LocString().ToLocalUpper() + ": " +
                                    TextUtilities.GetMachineTimer(bestTimeSpan, TextUtilities.TimeType.Minutes, false);
            }
            else
            {
                _recordLabel.TextColor = 0xfbfc84;
                _recordLabel.Filters = new Filter[] { new GlowFilter(Color32.FromARGB(0xFFA1794C), 10, 10, 1) };
                // A zero value leaves the record line blank instead of announcing a record.
                _recordLabel.Text = _raceTime == 0 ? "" : "menu.NEW_RECORD".LocString().ToLocalUpper();
                
            }
        }

		[Aspect(PointcutEnum.METHOD_EXECUTION, "* UserInterface.Popups.NewRaceEndPopup.EndRaceTimeBox.Animate(..)")]
		internal void Animate(object obj)
        {
            _audioGlobalActorComponent?.StartAction("Play_AE_coin_gauge_loop_start");
			
			// Resets the timer text to zero so that repeated calls count up from the start again.
			CurrentTime = 0;

			_recordLabel.Tween(1000, new TweenProperties(new { Alpha = 1.0f, X = 0 }, 0, Cubic.EaseOut));
            // Both tweens last 1000 ms with no delay; StopSound on completion ends the loop
            // started above.
            this.Tween(1000, new TweenProperties(new { CurrentTime = _raceTime }, 0, Cubic.EaseOut) { OnComplete = StopSound });

        }

        /// <summary>
        /// Has an event-style signature so it can be passed as a callback; plays a one-shot sound.
        /// </summary>
        internal void PlayWhoosh(object sender)
        {
            _audioGlobalActorComponent?.StartAction("Play_race_outro_stats_whoosh_right");

        }

        private void StopSound(object sender)
        {
            _audioGlobalActorComponent?.StartAction("Play_AE_coin_gauge_loop_stop");

        }
	}
}
