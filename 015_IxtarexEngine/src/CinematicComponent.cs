/*
 * Plays a cinematic timeline by seeking its actor groups to a moving time each frame. Play(string)
 * picks a window, either the whole cinematic or a named clip, sets the playing flag and notifies
 * active playable targets. OnUpdate then advances the time by the world's delta until the window
 * end, stops, and replays when looping. Play(float) only seeks and does not start playback; the
 * Time and TimeRatio setters both go through it. On creation, actor groups that don't resolve to
 * this game object, and tracks whose property references fail, are removed.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine.Debugging;
using Ixtarex.Engine.Helpers;
using Ixtarex.Util;
using Ixtarex.Templates;
using System.ComponentModel;
using Ixtarex.Sequences;
using System;
using Ixtarex.Audio;

namespace Ixtarex.Engine
{
	[Component("Animation/Cinematic", false, null, null)]
	[Scriptable]
	public class CinematicComponent : Component
	{
		public delegate void ClipEndedHandler();

        /// <summary>
        /// Current playback position and the window it runs in. Play(string) copies the window from
        /// the whole cinematic or from a clip, so later edits to TimeBegin or TimeEnd don't affect
        /// a running play.
        /// </summary>
        private float time;
        private float timeBegin;
        private float timeEnd;

        private Cinematic cinematic = new Cinematic();

        private bool isPlaying;
        /// <summary>
        /// Repeats the last Play(string) call for looping; it is assigned whenever isPlaying
        /// becomes true, so OnUpdate can call it without a null check.
        /// </summary>
        private Action Replay;

        public bool IsPlaying
        {
            get { return isPlaying; }
        }

        [Templates.TemplateIgnore]
        [Scriptable]
        public float Time
        {
            set
            {
                if(time != value)
                    Play(value);
            }
            get
            {
                return time;
            }
        }

        [Templates.TemplateIgnore]
        [Scriptable]
        public float TimeRatio
        {
            set
            {
                // Maps a 0–1 ratio into the play window after clamping: with a window of 2 to 6, a
                // ratio of 0.5 seeks to 4.
                Time = timeBegin + (timeEnd - timeBegin) * GameMath.Clamp01(value);
            }
            get
            {
                return GameMath.Clamp01((time - timeBegin) / (timeEnd - timeBegin));
            }
        }

        public event EventHandler CinematicStart;
        public event EventHandler CinematicStop;

        [Browsable(false)]
        public Ixtarex.Engine.Cinematic Cinematic
        {
            get
            {
                return cinematic;
            }
            set
            {
                cinematic = value;
                cinematic.Owner = this;

                if (Created)
                    PostResolveSourceNode();
            }
        }

        [Templates.TemplateIgnore]
        public float TimeBegin
        {
            get
            {
                return Cinematic.TimeBegin;
            }
            set
            {
                this.NotifySet(ref Cinematic.TimeBegin, value, "TimeBegin");
            }
        }

        [Templates.TemplateIgnore]
        public float TimeEnd
        {
            get
            {
                return Cinematic.TimeEnd;
            }
            set
            {
                this.NotifySet(ref Cinematic.TimeEnd, value, "TimeEnd");
            }
        }

        [Templates.TemplateIgnore]
        public string CurrentClip { get; private set; }

        public bool Loop { get; set; }
        public bool AutoPlay { get; set; }

        [Templates.TemplateIgnore]
        public bool ShowTrajectories { get; set; } = true;

        [Browsable(false)]
        public string Data { get; set; }

        public CinematicComponent()
        {
            cinematic.Owner = this;
        }

        protected override void OnCreate()
        {
            PostResolveSourceNode();
        }

        private void PostResolveSourceNode()
        {
            // Deferred query: ToList below enumerates it again, so ResolveGameObject runs a second
            // time on each group.
            var resolved = Cinematic.ActorGroups.Where(x => x.ResolveGameObject(GameObject));

            resolved.ForEach(ag =>
                             {
                                 var validTracks = ag.Tracks.Where(x => x.CreatePropertyReferences()).ToList();
                                 ag.Tracks.Clear();
                                 ag.Tracks.AddRange(validTracks);
                             });

            Cinematic.ActorGroups = resolved.ToList();
        }

        public override void OnStart()
        {
            // BeginPlay runs here even without AutoPlay, and Play calls it again when AutoPlay is
            // set.
            BeginPlay();
            if(AutoPlay)
            {
                Play();
            }
        }

        public event ClipEndedHandler OnClipEnded;

        public override void OnUpdate()
        {
            if(isPlaying)
            {
                // The current time is applied before advancing, so each frame shows the position
                // from before the step. With an end of 3, a time of 2.99 and a 0.016 s step, this
                // frame seeks 2.99. The next frame seeks exactly 3, stops and fires OnClipEnded.
                if(time <timeEnd)
                {
                    Play(time);
                    time += this.World.DeltaTime.Seconds;
                }
                else
                {
                    Play(timeEnd);

                    Stop();

                    if(OnClipEnded != null)
                        OnClipEnded();

                    if(Loop)
                        Replay();
                }
            }            
        }

        public override void OnStop()
        {
            base.OnStop();

            Stop();
        }

        [Scriptable]
        public void Play(string clipName = null)
        {
            if(clipName == null)
            {
                this.time = TimeBegin;
                this.timeBegin = TimeBegin;
                this.timeEnd = TimeEnd;
                this.CurrentClip = null;
            }
            else
            {
                // An unknown clip name returns here with no state changed, so a running play
                // continues.
                var clip = Cinematic.Clips.Find(c => c.Name == clipName);
                if(clip == null)
                    return;

                this.time = clip.TimeBegin;
                this.timeBegin = clip.TimeBegin;
                this.timeEnd = clip.TimeEnd;
                this.CurrentClip = clipName;
            }

            isPlaying = true;

            Replay = () => Play(clipName);

            BeginPlay();

            if(CinematicStart != null)
                CinematicStart(this, EventArgs.Empty);
        }

        private void BeginPlay()
        {
            // Only tracks whose target is an active ICinematicPlayable receive the start
            // notification; EndPlay does the same for the stop.
            foreach(var track in Cinematic.AllTracks)
            {
                var playable = track.Property.Instance as ICinematicPlayable;

                if(playable != null && playable.Active)
                    playable.BeginPlay();
            }
        }

        private void EndPlay()
        {
            foreach(var track in Cinematic.AllTracks)
            {
                var playable = track.Property.Instance as ICinematicPlayable;

                if(playable != null && playable.Active)
                    playable.EndPlay();
            }
        }

        [Scriptable]
        public void Stop(bool skipToEndOfClip = false)
        {
            if(isPlaying)
            {
                isPlaying = false;
                EndPlay();

                // Seeks to the end through the float overload, which does not restart playback.
                if(skipToEndOfClip)
                    Play(timeEnd);

                if(CinematicStop != null)
                    CinematicStop(this, EventArgs.Empty);

                // A CinematicStop handler may have started a new play, so the clip name is cleared
                // only if playback is still off.
                if(!isPlaying)
                    CurrentClip = null;
            }            
        }

        /// <summary>
        /// Seeks every actor group to the given time without touching isPlaying or firing events.
        /// </summary>
        public void Play(float time)
        {
            this.time = time;

            foreach(var group in Cinematic.ActorGroups)
                group.Play(time);
        }
    }
}
