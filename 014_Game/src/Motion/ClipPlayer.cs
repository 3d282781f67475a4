/*
 * A lazily created ClipPlayer singleton hooks the engine Ticker and, on each tick, advances every
 * registered clip by the tick's Dt milliseconds. When a clip's Play returns false, its repeat mode
 * decides whether it is removed, rewound, or rewound and reversed. ClipSequence chains clips into
 * one, Silence only lets time pass, and Interpolation supplies linear blends. Every clip is driven
 * through the same three members: Play(dt, reverse) returning false when time runs out,
 * Seek(progress) with progress in [0, 1], and duration.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;

namespace Game.Motion {

    /// <summary>
    /// Minimalistic clip animation system.
    ///
    /// Usage:
    /// ClipPlayer.instance.Play(someClip);
    /// or
    /// ClipPlayer.instance.Play(someClip, ClipPlayer.RepeatMode.Loop);
    /// etc.
    /// </summary>
    public class ClipPlayer {

        public enum RepeatMode {
            Once,
            Loop,
            Yoyo
        }

        private class PlayingClip {
            public Clip clip;
            public RepeatMode mode;
            public bool paused;
            public bool reversed;

            public PlayingClip(Clip clip, RepeatMode mode, bool paused, bool reversed) {
                this.clip = clip;
                this.mode = mode;
                this.paused = paused;
                this.reversed = reversed;
            }
        }

        /// <summary>
        /// Created on the first read of instance, and only then does its constructor subscribe
        /// Update to the ticker.
        /// </summary>
        private static ClipPlayer _instance;
        public static ClipPlayer instance {
            get {
                if (_instance == null) {
                    _instance = new ClipPlayer();
                }
                return _instance;
            }
        }

        private List<PlayingClip> _playingClips = new List<PlayingClip>();

        private ClipPlayer() {
            Ticker t = Ticker.Instance;
            t.Tick += Update;
        }

        private void Update(object sender, EventArgs e) {
            var dt = TimeSpan.FromMilliseconds(Ticker.Instance.Dt);
            // The index is advanced by hand because RemoveAt shifts later entries down; stepping
            // past a removed entry would skip the next clip.
            for (int i=0; i < _playingClips.Count;) {
                var pclip = _playingClips[i];
                // Paused clips are never passed to Play, so their time stands still until Resume.
                if (pclip.paused == false && pclip.clip.Play(dt, pclip.reversed) == false) {
                    switch (pclip.mode) {
                        case RepeatMode.Once:
                            _playingClips.RemoveAt(i);
                            break;
                        case RepeatMode.Loop:
                            pclip.clip.Seek(0);
                            ++i;
                            break;
                        // Yoyo rewinds and flips direction, so the next tick plays the clip the
                        // other way.
                        case RepeatMode.Yoyo:
                            pclip.clip.Seek(0);
                            pclip.reversed = !pclip.reversed;
                            ++i;
                            break;
                    }
                } else {
                    ++i;
                }
            }
        }

        /// <summary>
        /// Each call adds a new entry without rewinding the clip; the same clip played twice is
        /// advanced twice per tick, and Pause, Resume and Stop only reach the first entry.
        /// </summary>
        public void Play(Clip clip, RepeatMode mode=RepeatMode.Once) {
            var pclip = new PlayingClip(clip: clip, mode: mode, paused: false, reversed: false);
            _playingClips.Add(pclip);
        }

        public void Pause(Clip clip) {
            var pclip = _findClip(clip);
            if (pclip != null) {
                pclip.paused = true;
            }
        }

        public void Resume(Clip clip) {
            var pclip = _findClip(clip);
            if (pclip != null) {
                pclip.paused = false;
            }
        }

        public void Stop(Clip clip) {
            var pclip = _findClip(clip);
            if (pclip != null) {
                _playingClips.Remove(pclip);
            }
        }

        PlayingClip _findClip(Clip clip) {
            // Matches by reference, so only the exact clip object passed to Play is found.
            return _playingClips.Find(p => System.Object.ReferenceEquals(p.clip, clip));
        }
    }


    /// <summary>
    /// Play clips one after another.
    /// </summary>
    public class ClipSequence : Clip {
        public delegate void FinishEventHandler();
        /// <summary>
        /// Starting with an empty handler lets OnFinish be invoked without a null check.
        /// </summary>
        public event FinishEventHandler OnFinish = () => {};

        List<Clip> _clips = new List<Clip>();
        int _currentClip;
        bool _finished;

        /// <summary>
        /// Recomputed on each read by summing the child durations.
        /// </summary>
        public TimeSpan duration {
            get {
                TimeSpan result = new TimeSpan();
                foreach (var clip in _clips) {
                    result += clip.duration;
                }
                return result;
            }
        }

        /// <summary>
        /// Append the clip to the sequence.
        /// </summary>
        public void Append(Clip clip) {
            _clips.Add(clip);
        }

        /// <summary>
        /// Advance the time by the dt delta.
        /// </summary>
        /// <returns>Returns true if the clip still has stuff to play for given dt,
        /// and false if the time is over.</returns>
        public bool Play(TimeSpan dt, bool reverse=false) {
            // Once finished, the sequence keeps returning false until Seek clears the flag.
            if (_finished) return false;

            // _currentClip counts clips already finished whatever the direction; in reverse it is
            // mapped from the end, so with 3 clips and _currentClip 0 the clip at index 2 plays.
            int index = reverse ? _clips.Count - _currentClip - 1 : _currentClip;
            // When a child ends, the rest of dt is not carried over; the next child starts on the
            // following call.
            if (_clips[index].Play(dt, reverse) == false) {
                ++_currentClip;
                if (_currentClip >= _clips.Count) {
                    _finished = true;
                    OnFinish();
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Seek the clip to a specific position.
        /// </summary>
        /// <param name="progress">Position of clip in range of [0, 1].</param>
        public void Seek(float progress) {
            // Every child is rewound first, so clips before the target position start from zero.
            _finished = false;
            progress = GameMath.Clamp01(progress);
            foreach (var clip in _clips) {
                clip.Seek(0);
            }
            var ts = TimeSpan.FromSeconds(duration.TotalSeconds * progress);
            for (int i=0; i < _clips.Count; ++i) {
                var clip = _clips[i];
                var d = clip.duration;
                // Example: children of 2s and 3s with progress 0.6 give ts 3s; the first is
                // skipped leaving 1s, then the second becomes current and seeks to 1/3. The last
                // clip also takes the case where ts equals the total.
                if (ts < d || i == _clips.Count - 1) {
                    _currentClip = i;
                    clip.Seek((float)ts.TotalSeconds / (float)d.TotalSeconds);
                    break;
                } else {
                    ts -= d;
                }
            }
        }
    }


    /// <summary>
    /// Delayed clip.
    /// </summary>
    public class Silence : Clip {
        public delegate void FinishEventHandler();
        public event FinishEventHandler OnFinish = () => {};

        TimeSpan _duration;
        TimeSpan _currentTime;
        bool _finished;

        public Silence(TimeSpan duration) {
            _duration = duration;
        }

        public bool Play(TimeSpan dt, bool reverse=false) {
            if (_finished) return false;

            // The reverse flag is ignored; silence only counts time forward.
            _currentTime += dt;
            // A zero duration makes the first Play report finished.
            if (_currentTime >= _duration) {
                _finished = true;
                OnFinish();
                return false;
            }
            return true;
        }

        public void Seek(float progress) {
            _finished = false;
            progress = GameMath.Clamp01(progress);
            _currentTime = TimeSpan.FromSeconds(_duration.TotalSeconds * progress);
        }

        /// <summary>
        /// Duration of silence.
        /// </summary>
        public TimeSpan duration {
            get {
                return _duration;
            }
        }
    }

    /// <summary>
    /// Interpolation helpers.
    /// </summary>
    public class Interpolation {

        /// <summary>
        /// Linearly interpolate between two floats.
        /// </summary>
        /// <param name="first">First float value.</param>
        /// <param name="second">Second float value.</param>
        /// <param name="scale">Interpolation factor in range [0, 1].</param>
        public static float Lerp(float first, float second, float scale) {
            // scale is not clamped: Lerp(2, 6, 0.25) gives 3, and values outside [0, 1]
            // extrapolate.
            return first + (second - first)  * scale;
        }

        /// <summary>
        /// Linearly interpolate between two Angle values.
        /// </summary>
        public static Angle Lerp(Angle first, Angle second, float scale) {
            return first + (second - first)  * scale;
        }

        /// <summary>
        /// Linearly interpolate between two Vector2 values.
        /// </summary>
        public static Vector2 Lerp(Vector2 first, Vector2 second, float scale) {
            return first + (second - first)  * scale;
        }
    }
}
