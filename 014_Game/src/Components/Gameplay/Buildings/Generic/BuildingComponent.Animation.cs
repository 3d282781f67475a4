/*
 * Plays building animation clips through one of two back-ends, an animation binder or a cinematic,
 * and reports clip ends to subclasses through AnimClipEnded. Each request is wrapped in a pair of
 * actions and handed to _PlayAnimClip. That method runs the binder action when a binder is set,
 * deferring it until the binder has loaded, and otherwise runs the cinematic action. The timed
 * variants work out where a clip should be for a given end time, then jump to the end, freeze on
 * the first frame and schedule the start, or start part-way or at an adjusted speed.
 * _lastClipPlayed names the clip reported on end events and drives clip-specific sounds, and
 * _animUpdateId holds the single pending scheduled start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Game.UI;
using Ixtarex.Util;
using Game.Utils;
using Game.Components.Gameplay.Buildings.Utils;
using Game.Data;
using Game.Utils.Extensions;
using System.ComponentModel;
using Ixtarex.Sequences;

namespace Game.Components.Gameplay.Buildings.Generic
{
    public partial class BuildingComponent
    {
        private AnimationBinderComponent _animCmp;
        private CinematicComponent _cineCmp;
        /// <summary>
        /// Holds at most one binder action waiting for the binder to load; a newer request replaces
        /// an older one.
        /// </summary>
        private Action _animDelayedAction; // Can be null
        private uint _animUpdateId = 0;
        private string _lastClipPlayed = string.Empty;

        public string LastClipPlayed => _lastClipPlayed;

        [Browsable(true), Category("007.Building Anim")]
        public AnimationBinderComponent Animation { get => _animCmp; set => _SetAnimCmp(value); }
        [Browsable(true), Category("007.Building Anim")]
        public CinematicComponent Cinematic { get => _cineCmp; set => _SetCineCmp(value); }

        /// <summary>
        /// Clip names for editor choice lists: binder clips when a binder is set, else cinematic
        /// clip names, else an empty map.
        /// </summary>
        [TemplateIgnore(true)]
        public Dictionary<string, string> AnimClip_Choices => Animation?.CurrentClip_Values.ToDictionary(p => p.Key, p => p.Key)
                                                              ?? Cinematic?.Cinematic?.Clips.ToDictionary(c => c.Name, c => c.Name)
                                                              ?? new Dictionary<string, string>();

        /// <summary>
        /// Moves the load and animator-event subscriptions from the previous binder to the new one,
        /// so a replaced binder no longer reports into this building.
        /// </summary>
        private void _SetAnimCmp(AnimationBinderComponent animCmp)
        {
            if (_animCmp != null)
            {
                _animCmp.OnLoaded -= _AnimLoaded;
                _animCmp.EventHandlers -= _AnimEvent;
            }

            _animCmp = animCmp;

            if (_animCmp != null)
            {
                _animCmp.OnLoaded += _AnimLoaded;
                _animCmp.EventHandlers += _AnimEvent;
            }
        }
        /// <summary>
        /// AutoPlay is turned off so the cinematic plays only the clips requested through
        /// PlayAnimClip.
        /// </summary>
        private void _SetCineCmp(CinematicComponent cineCmp)
        {
            if (_cineCmp != null) _cineCmp.OnClipEnded -= _CineClipEnded;

            _cineCmp = cineCmp;

            if (_cineCmp != null)
            {
                _cineCmp.AutoPlay = false;
                _cineCmp.OnClipEnded += _CineClipEnded;
            }
        }
        /// <summary>
        /// Unsubscribes itself, so it handles one load per subscription, then plays the action
        /// parked while ClipCount was -1 and clears it.
        /// </summary>
        private void _AnimLoaded(bool success)
        {
            _animCmp.OnLoaded -= _AnimLoaded;
            _PlayAnimClip(_animDelayedAction, null);
            _animDelayedAction = null;
        }
        private void _AnimEvent(object sender, AnimatorEventArgs e)
        {
            // Only the animator's clipEnd event is forwarded. The binder's current clip name is
            // preferred, and the last requested name is used when it is null.
            if (e.Name == "clipEnd")
                AnimClipEnded(_animCmp.CurrentClipName ?? _lastClipPlayed);
        }
        private void _CineClipEnded()
        {
            AnimClipEnded(_cineCmp.CurrentClip ?? _lastClipPlayed);
            _CineEndSoundStartAction();
        }
        /// <summary>
        /// Plays a clip-specific sound after a cinematic clip ends, keyed on the last clip
        /// requested.
        /// </summary>
        private void _CineEndSoundStartAction()
        {
            if (_lastClipPlayed == "boat_returns")
                PlayGlobalSound("sfx_cutscene_boat_arrival");
        }

        /// <summary>
        /// The binder wins when both back-ends are set. A ClipCount of -1 is treated as a binder
        /// that has not loaded, so the action is parked for _AnimLoaded instead of run. The
        /// departure sound check runs after the action, so it sees the clip name the action just
        /// recorded.
        /// </summary>
        private void _PlayAnimClip(Action animAction, Action cineAction)
        {
            if (_animCmp != null)
            {
                if (_animCmp.ClipCount == -1)
                    _animDelayedAction = animAction;
                else
                {
                    animAction?.Invoke();
                    if (_lastClipPlayed == "truck_order_deliver")
                        PlayGlobalSound("sfx_cutscene_truck_departure");
                }
            }
            else if (_cineCmp != null)
            {
                cineAction?.Invoke();
            }
        }

        /// <summary>
        /// Length in milliseconds, since callers feed it to AddMilliseconds and TimeMS. It comes
        /// from the binder, or from the cinematic clip's end minus its begin. The result is -1 when
        /// the clip is not found or no back-end is set.
        /// </summary>
        protected float GetAnimClipLength(string clipName)
        {
            if (_animCmp != null)
            {
                int clipIdx = _animCmp.GetClipIndex(clipName);
                if (clipIdx != -1)
                    return _animCmp.GetClipLength(clipIdx);
            }
            else if (_cineCmp != null)
            {
                var clip = _cineCmp.Cinematic.Clips.FirstOrDefault(c => c.Name == clipName);
                if (clip != null)
                    return clip.TimeEnd - clip.TimeBegin;
            }
            return -1;
        }
        /// <summary>
        /// Checks the cinematic first and returns the whole length of its current clip. For a
        /// binder it returns CurrentClipLength, and with neither back-end it returns zero.
        /// </summary>
        protected TimeSpan GetAnimLeftDuration()
        {
            if (_cineCmp != null)
                return TimeSpan.FromMilliseconds(GetAnimClipLength(_cineCmp.CurrentClip));
            else if (_animCmp != null)
                return TimeSpan.FromMilliseconds(_animCmp.CurrentClipLength);
            else
                return TimeSpan.Zero;
        }
        protected DateTime GetAnimEndTime() => DateTime.Now + GetAnimLeftDuration();

        /// <summary>
        /// Blank clip names are ignored. On the binder, an unknown clip leaves the current one
        /// playing; otherwise startOffset is the start position in milliseconds. On the cinematic,
        /// speed matters only when it is zero: the clip is then stopped right after it starts, so
        /// it rests on its first frame.
        /// </summary>
        protected void PlayAnimClip(string clipName, bool loop = false, float speed = 1, float startOffset = 0)
        {
            if (!string.IsNullOrWhiteSpace(clipName))
                _PlayAnimClip(() =>
                              {
                                  if (_animCmp.GetClipIndex(clipName) != -1)
                                      {
                                          _animCmp.CurrentClipName = _lastClipPlayed = clipName;
                                          _animCmp.TimeMS = startOffset;
                                          _animCmp.TimeScale = speed;
                                          _animCmp.Loop = loop;
                                      }
                              },
                              () =>
                              {
                                  if (_cineCmp.Cinematic.Clips.Any(c => c.Name == clipName))
                                  {
                                      _lastClipPlayed = clipName;
                                      _cineCmp.Play(clipName);
                                      if (speed == 0)
                                          _cineCmp.Stop(false);
                                      _cineCmp.Loop = loop;
                                  }
                              });
        }

        /// <summary>
        /// Places a clip so that, played at speed, it finishes at endTime. The clip's natural start
        /// is endTime minus the clip length divided by speed.
        /// </summary>
        protected void PlayAnimClipToEndAt(string clipName, DateTime endTime, float speed = 1f)
        {
            if (!string.IsNullOrWhiteSpace(clipName))
            {
                Action action = () =>
                {
                    float clipLength = GetAnimClipLength(clipName);
                    if (clipLength > 0)
                    {
                        var startTime = endTime.AddMilliseconds(-clipLength / speed);
                        if (endTime.IsPast())
                        {
                            // Already over: jump to the last frame by starting at an offset equal
                            // to the clip length.
                            PlayAnimClip(clipName, false, 1f, clipLength);
                        }
                        else if (startTime.IsFutur())
                        {
                            // Not started yet: freeze on frame 0 now, and replace any earlier
                            // scheduled start with one at startTime.
                            PlayAnimClip(clipName, false, 0, 0);
                            CancelUpdate(_animUpdateId);
                            _animUpdateId = ScheduleUpdate(startTime, () => PlayAnimClip(clipName, false, speed, 0)); 
                        }
                        else
                        {
                            // In progress: start at the elapsed time. Example with speed 1: a 2000
                            // ms clip ending 1500 ms from now started 500 ms ago, so it plays from
                            // offset 500.
                            PlayAnimClip(clipName, false, speed, (float)(ServerTime.Now - startTime).TotalMilliseconds);
                        }
                    }
                };

                // The same action serves both back-ends, since GetAnimClipLength and PlayAnimClip
                // pick the back-end themselves.
                _PlayAnimClip(action, action);
            }
        }
        /// <summary>
        /// Like PlayAnimClipToEndAt, but it always plays the whole clip from frame 0. When time is
        /// short it changes speed instead of offset, and allowSlowAnim also stretches the clip over
        /// a longer wait instead of freezing it.
        /// </summary>
        protected void PlayAnimClipInFullToEndAt(string clipName, DateTime endTime, bool allowSlowAnim = false)
        {
            if (!string.IsNullOrWhiteSpace(clipName))
            {
                Action action = () =>
                {
                    float clipLength = GetAnimClipLength(clipName);
                    if (clipLength > 0)
                    {
                        var now = ServerTime.Now;
                        var startAt = endTime.AddMilliseconds(-clipLength);
                        if (endTime <= now)
                        {
                            PlayAnimClip(clipName, false, 1f, clipLength);
                        }
                        else if (now < startAt && !allowSlowAnim)
                        {
                            PlayAnimClip(clipName, false, 0, 0);
                            CancelUpdate(_animUpdateId);
                            _animUpdateId = ScheduleUpdate(startAt, () => PlayAnimClip(clipName, false, 1f, 0));
                        }
                        else
                        {
                            // Speed is the clip length divided by the time left. Example: a 2000
                            // ms clip with 500 ms left runs at speed 4; with allowSlowAnim and
                            // 8000 ms left it runs at 0.25 and takes the full 8000 ms.
                            var totalDuration = endTime - startAt;
                            var timeLeft = endTime - now;
                            float speed = (float)(totalDuration.TotalMilliseconds / timeLeft.TotalMilliseconds);
                            PlayAnimClip(clipName, false, speed, 0);
                        }
                    }
                };

                _PlayAnimClip(action, action);
            }
        }
        /// <summary>
        /// Called when a clip ends on either back-end; the base does nothing.
        /// </summary>
        protected virtual void AnimClipEnded(string clipName)
        {

        }
    }
}
