/*
 * Plays a Cinematic on its game object. OnStart binds actor groups and their tracks to the scene
 * and drops any that fail to bind. While playing, OnUpdate seeks every actor group to the current
 * time and then advances it by the world's frame delta. On reaching the end it plays the final
 * frame, stops, raises the clip-ended event and, if Loop is set, replays the same clip.
 * Play(string) sets the active range to the whole cinematic or to a named clip and starts
 * playback; Stop ends it and calls EndPlay on active playables. The time fields are shared by
 * these methods, so a Play call must set them before OnUpdate advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Scriptable]
    [Component("Animation/Cinematic", false)]
    public class CinematicComponent : Component, IStaticBatchMeshProvider
    {
        public delegate void ClipEndedHandler();
        public event ClipEndedHandler OnClipEnded;

        public event EventHandler CinematicStart;

        public event EventHandler CinematicStop;

        /// <summary>
        /// Starts as an empty cinematic owned by this component.
        /// </summary>
        Cinematic cinematic = new Cinematic();

        [System.ComponentModel.Browsable(false)]
        public Cinematic Cinematic
        {
            get
            {
                return cinematic;
            }

            set
            {
                // A new cinematic is rebound to the scene only once the component is created;
                // before that, OnStart does the binding.
                cinematic = value;
                cinematic.Owner = this;

                if (Created)
                    PostResolveSourceNode();
            }
        }

        #region Params

        /// <summary>
        /// Current playback time in seconds. timeBegin and timeEnd below are the active range
        /// copied by Play(string), separate from the cinematic's full range.
        /// </summary>
        private float time = 0;

        private float timeBegin = 0;

        private float timeEnd = 30;

        [TemplateIgnore(true)]
        public float TimeBegin
        {
            get { return Cinematic.TimeBegin; }
            // This writes the cinematic's field, so a running playback keeps its copied range
            // until the next Play.
            set { NotifySet(ref Cinematic.TimeBegin, value); }
        }

        [TemplateIgnore(true)]
        public float TimeEnd
        {
            get { return Cinematic.TimeEnd; }
            set { NotifySet(ref Cinematic.TimeEnd, value); }
        }

        [Scriptable]
        [TemplateIgnore(true)]
        public float Time
        {
            get { return time; }

            set
            {
                // Assigning the current value does nothing. Any other value seeks through
                // Play(float) without starting or stopping playback.
                if (time != value)
                    Play(value);
            }
        }

        [Scriptable]
        [TemplateIgnore(true)]
        public float TimeRatio
        {
            // Position within the active range, clamped to 0..1: with a range of 2 to 6 and a time
            // of 5, this gives 0.75.
            get { return GameMath.Clamp01((time - timeBegin) / (timeEnd - timeBegin)); }
            // With a range of 2 to 6, a value of 0.5 seeks to 4; values outside 0..1 are clamped
            // first.
            set { Time = timeBegin + (timeEnd - timeBegin) * GameMath.Clamp01(value); }
        }

        [TemplateIgnore(true)]
        public string CurrentClip
        {
            private set;
            get;
        }

        [TemplateIgnore(true)]
        public bool ShowTrajectories
        {
            get;
            set;
        } = true;

        public bool Loop
        {
            get;
            set;
        }

        public bool AutoPlay
        {
            get;
            set;
        }

        /// <summary>
        /// True from Play(string) until Stop. Play(float) does not change it.
        /// </summary>
        bool isPlaying = false;

        [System.ComponentModel.Browsable(false)]
        public string Data { get; set; }

        #endregion

        #region Cinematic/Sequence

        public bool IsPlaying { get { return isPlaying; } }

        /// <summary>
        /// Set by every Play(string) call to repeat that same call. It is always set by the time
        /// OnUpdate uses it, because isPlaying only becomes true inside Play(string).
        /// </summary>
        Action Replay;

        public CinematicComponent()
        {
            cinematic.Owner = this;
        }
        /// <summary>
        /// Resolve all assets
        /// </summary>
        public void PostResolveSourceNode(bool forceReset = false)
        {
            var actorGroups = Cinematic.ActorGroups;

            // With no groups there is nothing to bind.
            if (actorGroups.Count == 0)
                return;

            // Objects must be resolved before tracks, because CreatePropertyReferences reads the
            // group's GameObject. Groups whose object is not found are dropped from the cinematic.
            var actorGroupsWithResolvedGameObject = actorGroups.Where(x => x.ResolveGameObject(GameObject, forceReset)).ToList();

            MoreLinq.ForEach(actorGroupsWithResolvedGameObject, ag =>
            {
                // Tracks whose property cannot be bound are removed from their group.
                var tracksWithResolvedProperty = ag.Tracks.Where(x => x.CreatePropertyReferences(forceReset)).ToList();
                ag.Tracks.Clear();
                ag.Tracks.AddRange(tracksWithResolvedProperty);
            });


            // The list is refilled in place, so anything holding a reference to ActorGroups keeps
            // seeing the current groups.
            Cinematic.ActorGroups.Clear();
            foreach (var x in actorGroupsWithResolvedGameObject) Cinematic.ActorGroups.Add(x);
        }

        public override void OnStart()
        {
            // forceReset rebuilds every binding from its stored path. BeginPlay runs even without
            // AutoPlay, and Play calls it again.
            PostResolveSourceNode(true);
            BeginPlay();

            if (AutoPlay)
                Play();
        }

        public override void OnUpdate()
        {
            if (isPlaying)
            {
                // Each frame samples the current time before adding the delta. With an end of 30
                // and a time of 29.99, the frame plays 29.99, and the next frame takes the end
                // branch.
                if (time < timeEnd)
                {
                    Play(time);
                    time += World.DeltaTime.Seconds;
                }

                else
                {
                    // Makes sure the last frame lands exactly on the end time before stopping.
                    Play(timeEnd);
                    Stop();
                    if (OnClipEnded != null)
                        OnClipEnded.Invoke();

                    // Replay runs after Stop, so it restarts from the start of the same clip, or
                    // of the whole cinematic.
                    if (Loop)
                        Replay();
                }
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            Stop();
        }

        /// <summary>
        /// Call this if you want any of the animations inside the sequence to restart.
        /// </summary>
        [Scriptable]
        public void Play(string clipName = null)
        {
            // A null name plays the cinematic's full range.
            if (clipName == null)
            {
                time = TimeBegin;
                timeBegin = TimeBegin;
                timeEnd = TimeEnd;
                CurrentClip = null;
            }
            else
            {
                var clip = Cinematic.Clips.Find(c => c.Name == clipName);
                // An unknown clip name returns without changing any playback state.
                if (clip == null)
                    return;

                time = clip.TimeBegin;
                timeBegin = clip.TimeBegin;
                timeEnd = clip.TimeEnd;
                CurrentClip = clipName;
            }

            isPlaying = true;

            // Captures clipName so that looping restarts the same clip.
            Replay = () => Play(clipName);

            // Active playables get BeginPlay before CinematicStart is raised.
            BeginPlay();

            if (CinematicStart != null)
                CinematicStart(this, EventArgs.Empty);
        }

        void BeginPlay()
        {
            foreach (var track in Cinematic.AllTracks)
            {
                var playable = track.Property.Instance as ICinematicPlayable;

                if (playable != null && playable.Active)
                    playable.BeginPlay();
            }
        }

        void EndPlay()
        {
            foreach (var track in Cinematic.AllTracks)
            {
                var playable = track.Property.Instance as ICinematicPlayable;
                
                if (playable != null && playable.Active)
                    playable.EndPlay();
            }
        }

        /// <summary>
        /// Call this if you want to manually stop the sequence.
        /// </summary>
        [Scriptable]
        public void Stop(bool skipToEndOfClip = false)
        {
            // Acts only while playing, so calling it again does nothing.
            if (isPlaying)
            {
                isPlaying = false;

                EndPlay();

                if (skipToEndOfClip)
                    Play(timeEnd);

                if (CinematicStop != null)
                    CinematicStop(this, EventArgs.Empty);

                // A CinematicStop handler may have called Play again; in that case the new
                // CurrentClip is kept.
                if (!isPlaying)
                {
                    // we are staying stopped.
                    CurrentClip = null;
                }
            }
        }

        /// <summary>
        /// Seek to a specific time in the sequence.
        /// This plays every actor group of the cinematic at the given time.
        /// </summary>
        /// <param name="time">Time in seconds</param>
        public void Play(float time)
        {
            // Only seeks. Groups are played in list order, and isPlaying is not changed.
            this.time = time;
            foreach (var actor in Cinematic.ActorGroups)
            {
                actor.Play(time);
            }
        }
        #endregion

        /// <summary>
        /// Yields all MeshComponents of go if any track animates go's local position, rotation or
        /// scale. The exact type check excludes instances of types derived from GameObject.
        /// </summary>
        public IEnumerable<MeshComponent> GetMeshesHavingMatrixAnimation(GameObject go)
        {
            foreach (var track in Cinematic.AllTracks)
            {
                if (track.Property.Instance?.GetType() == typeof(GameObject)
                    && (track.Property.Instance as GameObject == go)
                    && (track.Property.PropertyInfo.Name.EndsWith("LocalPosition")
                        || track.Property.PropertyInfo.Name.EndsWith("LocalRotation")
                        || track.Property.PropertyInfo.Name.EndsWith("LocalScale"))
                )
                {
                    foreach (var mesh in go.AllComponents.OfType<MeshComponent>())
                    {
                        yield return mesh;
                    }
                    // Stops after the first matching track, so meshes are not yielded again for
                    // the other transform tracks.
                    yield break;
                }
            }
        }
    }

    /// <summary>
    /// A nested cinematic; ActorGroup.Play seeks it with its parent's time.
    /// </summary>
    [Component("Sub Cinematic", true)]
    public class SubCinematicComponent : CinematicComponent
    {
        public SubCinematicComponent() : base()
        {
        }
    }
}
