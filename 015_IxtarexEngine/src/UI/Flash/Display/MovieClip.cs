/*
 * Plays a timeline from a MovieClipDefinition. Advance counts elapsed time down and, once a frame
 * time has passed, AdvanceTimeline moves CurrentFrame on, wrapping to frame 0. Each step rebuilds
 * playlist children through the Sprite tag methods and runs the script registered for the frame it
 * reaches. GotoFrame jumps by reverse-executing tags back to an earlier frame, or state-executing
 * the frames in between on the way forward, and leaves the clip stopped. Scripts are kept per
 * frame index: SetFrameScript arms one in currentFrameScript, and a goto moves an unfired one into
 * gotoFrameScript so it still runs on the next step.
 */
using Ixtarex.Aspects;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixtarex.Engine.UI.Flash.Display
{
    public class MovieClip : Sprite, IFastAccess
    {
        /// <param name="movieDef"> if not specified, movieDef will be searched in FlashEngine </param>
        public MovieClip() : this(null) {}
        /// <summary>
        /// The Sprite base constructor has already resolved MovieDef and placed frame 0's children
        /// before this body runs. Setting IsPlaying goes through the setter, so NeedsAdvance is
        /// computed. The accumulator starts at one frame time, so the first step happens only after
        /// that much time has passed.
        /// </summary>
        public MovieClip(MovieClipDefinition movieDef = null) : base(movieDef)
        {
            IsPlaying = true;
            FrameScripts = new Dictionary<int, FrameScript>();

            timeAccumulator = timeAccumulator.Add(MovieDef?.SwfFile.FrameTime ?? SWFFile.DefaultFrameTime);
        }

        #region ActionScript properties

        [Category("MovieClip")]
        public int CurrentFrame { get; internal set; }

        [Category("MovieClip")]
        public int TotalFrames { get { return MovieDef == null ? 0 : MovieDef.FrameCount; } }

        [Category("MovieClip")]
        public string CurrentFrameLabel { get { return GetCurrentFrameLabel(); } }

        [Category("MovieClip")]
        public string CurrentLabel { get { return GetCurrentLabel(); } }

        [Category("MovieClip")]
        public FrameLabel[] CurrentLabels { get { return MovieDef == null ? null : MovieDef.Labels; } }
        #endregion

        /// <summary>
        /// The MovieClip timeline does not advance while IsPlaying is false.
        /// Also unlike other object attributes, this is not Category ReadOnly for the editor,
        /// so that it can be set in the editor to visualize the stopped frame.
        /// </summary>
        [Category("MovieClip")]
        public bool IsPlaying
        {
            get { return isPlaying; }
            internal set // Internal so it can be controlled by script but does not show up elsewhere
            {
                // Only a real change recomputes NeedsAdvance, so repeated Play or Stop calls do
                // nothing.
                if (isPlaying != value)
                {
                    isPlaying = value;
                    UpdateNeedsAdvanceInternal();
                }
            }
        }
        private bool isPlaying;

        #region GotoFrame
        public void GotoAndPlay(int frame)
        {
            // GotoFrame also returns true for the frame already shown, after stopping the clip, so
            // this restarts playback. For an out-of-range frame it has already stopped the clip,
            // and the clip stays stopped.
            if (GotoFrame(frame))
            {
                IsPlaying = true;
            }
        }

        public void GotoAndPlay(string label)
        {
            // An unknown label gives -1, which GotoFrame rejects, so the clip ends up stopped
            // rather than playing.
            if (GotoFrame(GetFrameIndex(label)))
            {
                IsPlaying = true;
            }
        }

        public void GotoAndStop(int frame)
        {
            // The result is ignored: the clip is stopped even when the frame is out of range or
            // there is no definition.
            GotoFrame(frame);
            IsPlaying = false;
        }

        public void GotoAndStop(string label)
        {
            GotoFrame(GetFrameIndex(label));
            IsPlaying = false;
        }

        public void NextFrame()
        {
            // On the last frame this asks for frame FrameCount, which GotoFrame rejects, so the
            // clip only stops.
            if (CurrentFrame < MovieDef.FrameCount)
            {
                GotoAndStop(CurrentFrame + 1);
            }
        }

        public void PrevFrame()
        {
            if (CurrentFrame > 0)
            {
                GotoAndStop(CurrentFrame - 1);
            }
        }

        public void Play()
        {
            IsPlaying = true;
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public static void StopScript(MovieClip movie)
        {
            movie.Stop();
        }

        public void AddFrameScript(int frame, FrameScript frameScript)
        {
            if (FrameScripts == null)
            {
                FrameScripts = new Dictionary<int, FrameScript>();
            }
            // Removing first lets Dictionary.Add replace an existing script instead of throwing on
            // a duplicate key.
            RemoveFrameScript(frame);
            FrameScripts.Add(frame, frameScript);
            // A script for the frame already shown is armed now, so it fires on the next timeline
            // step instead of waiting for the clip to come back to this frame.
            if (frame == CurrentFrame)
            {
                SetFrameScript(frame);
            }
        }

        public void AddFrameScript(string label, FrameScript frameScript)
        {
            // An unknown label maps to -1, so the script is stored under frame -1.
            AddFrameScript(GetFrameIndex(label), frameScript);
        }

        public void AddFrameScripts(Dictionary<string, FrameScript> scripts)
        {
            if (FrameScripts == null)
            {
                FrameScripts = new Dictionary<int, FrameScript>();
            }

            foreach (KeyValuePair<string, FrameScript> script in scripts)
            {
                int frameIndex = GetFrameIndex(script.Key);
                // Unlike AddFrameScript, an existing entry is not removed first, so a frame that
                // already has a script makes Dictionary.Add throw ArgumentException.
                FrameScripts.Add(frameIndex, script.Value);
                if (frameIndex == CurrentFrame)
                {
                    SetFrameScript(frameIndex);
                }
            }
        }

        public void RemoveFrameScript(int frame)
        {
            if (FrameScripts != null && FrameScripts.ContainsKey(frame))
            {
                FrameScripts.Remove(frame);
            }
        }

        /// <summary>
        /// Returns -1 when there is no definition or the label is unknown; GotoFrame treats that as
        /// out of range.
        /// </summary>
        public int GetFrameIndex(string label)
        {
            if (LabelToFrame != null && LabelToFrame.TryGetValue(label, out int frame))
            {
                return frame;
            }
            return -1;
        }

        #endregion

        #region GotoFrame internals
        private Dictionary<int, string> FrameToLabel { get { return MovieDef == null ? null : MovieDef.FrameToLabel; } }
        private Dictionary<string, int> LabelToFrame { get { return MovieDef == null ? null : MovieDef.LabelToFrame; } }
        /// <summary>
        /// Holds the unfired script of the frame left by a goto, so AdvanceTimeline runs it before
        /// anything else on the next step.
        /// </summary>
        private FrameScript gotoFrameScript;
        /// <summary>
        /// Holds the script armed for the current frame. AdvanceTimeline clears it before calling
        /// it, so each arrival at a frame runs it at most once.
        /// </summary>
        private FrameScript currentFrameScript;
        private Dictionary<int, FrameScript> FrameScripts { get; set; }    // frameIndex to FrameCallback

        /// <summary>
        /// With no definition this returns false and changes nothing. For a frame outside 0 to
        /// FrameCount - 1 it stops the clip and returns false. Every other path leaves IsPlaying
        /// false, and GotoAndPlay sets it back.
        /// </summary>
        internal bool GotoFrame(int targetFrame)
        {
            if (MovieDef == null)
            {
                return false;
            }

            if (targetFrame >= MovieDef.FrameCount || targetFrame < 0)
            {
                IsPlaying = false;
                return false;
            }
            // Jumping to the frame already shown re-executes no tags and does not re-arm its
            // script.
            if (targetFrame == CurrentFrame)
            {
                IsPlaying = false;
                return true;
            }
            // An unfired script of the frame being left is kept for the next step. When none is
            // armed, this also clears any earlier gotoFrameScript.
            gotoFrameScript = currentFrameScript;
            currentFrameScript = null;

            // Example: going from frame 5 to frame 2 undoes frames 5, 4 and 3 in that order, then
            // executes frame 2's tags.
            if (targetFrame < CurrentFrame)
            {
                // If targetFrame comes before the current frame then reverse execute the play list tags
                // of each frame back to it and then forward execute the tags of the target frame.
                for (int currentFrame = CurrentFrame; currentFrame > targetFrame; currentFrame--)
                {
                    ExecuteFrameTagsReverse(currentFrame);
                }
                ExecuteFrameTags(targetFrame);
            }
            else if (targetFrame > CurrentFrame)
            {
                // path for advancing frame by frame
                for (int currentFrame = CurrentFrame + 1; currentFrame < targetFrame; currentFrame++)
                {
                    // Example: going from frame 2 to frame 5 sends frames 3 and 4 through the
                    // state path, and only frame 5 through the full Execute path.
                    ExecuteFrameTags(currentFrame, stateOnly: true);
                }
                ExecuteFrameTags(targetFrame);
            }

            // AdvanceTimeline runs an armed script even while the clip is stopped, so the target
            // frame's script fires on the next step. If the frame has no script, this clears
            // currentFrameScript instead.
            SetFrameScript(targetFrame);

            CurrentFrame = targetFrame;
            IsPlaying = false;
            // The script fields changed above without a recompute, and the IsPlaying setter
            // recomputes only on a real change, so this call brings NeedsAdvance up to date.
            UpdateNeedsAdvanceInternal();
            return true;
        }

        internal string GetCurrentFrameLabel()
        {
            if (FrameToLabel == null)
            {
                return null;
            }

            string label = null;
            // TryGetValue leaves label null when the current frame has no label of its own.
            FrameToLabel.TryGetValue(CurrentFrame, out label);
            return label;
        }

        /// <summary>
        /// Returns the name of the last label at or before CurrentFrame, which relies on the labels
        /// being in ascending frame order.
        /// </summary>
        internal string GetCurrentLabel()
        {
            var labels = CurrentLabels;
            if (labels == null || labels.Length == 0)
            {
                return null;
            }

            int labelIndex;
            for (labelIndex = 0; labelIndex < labels.Length; labelIndex++)
            {
                if (CurrentFrame < labels[labelIndex].frame)
                {
                    break;
                }
            }
            // Example: with labels at frames 0 and 10, frame 7 stops the loop at index 1 and gives
            // label 0, while frame 12 ends it at 2 and gives label 1. If the first label comes
            // after CurrentFrame, the index is -1 and the result is null.
            labelIndex = Math.Min(labelIndex - 1, labels.Length - 1);
            if (labelIndex < 0)
            {
                return null;
            }
            return labels[labelIndex].name;
        }

        // reset frameCallback and set to callback if frame == currentFrame
        internal void SetFrameScript(int frame)
        {
            if (FrameScripts != null)
            {
                // TryGetValue sets currentFrameScript to null when the frame has no script, so
                // this also discards a script still pending for another frame.
                FrameScripts.TryGetValue(frame, out currentFrameScript);
                UpdateNeedsAdvanceInternal();
            }
        }
        #endregion

        public override void Advance(ref TimeSpan dt)
        {
            // A hidden clip neither counts time nor advances its children, because base.Advance is
            // skipped as well.
            if (!Visible)
            {
                return;
            }

            timeAccumulator = timeAccumulator.Subtract(dt);
            // At most one step runs per call, and a negative remainder is carried, so a lag is
            // worked off over later calls. Example with a frame time of 40 ms: 40 - 100 = -60, so
            // one step runs and -60 + 40 = -20. A next call with dt 16 gives -36, another step,
            // then 4.
            if (timeAccumulator.TotalMilliseconds <= 0)
            {
                AdvanceTimeline();
                timeAccumulator = timeAccumulator.Add(MovieDef?.SwfFile.FrameTime ?? SWFFile.DefaultFrameTime);
            }
            UpdateNeedsAdvanceInternal();

            base.Advance(ref dt);
        }

        private void AdvanceTimeline()
        {
            // A script left unfired by a goto runs first, before the timeline moves.
            if (gotoFrameScript != null)
            {
                gotoFrameScript(this);
                gotoFrameScript = null;
            }

            if (IsPlaying && MovieDef != null)
            {
                int previousFrame = CurrentFrame;
                CurrentFrame++;
                // Past the last frame the timeline wraps to 0. With a single frame, previousFrame
                // equals CurrentFrame, so no tags are re-executed.
                if (CurrentFrame >= MovieDef.FrameCount)
                {
                    CurrentFrame = 0;
                }

                if (CurrentFrame != previousFrame)
                {
                    if (CurrentFrame == 0 && MovieDef.FrameCount > 1)
                    {
                        // looping back to the first frame: remove playlist children that frame 0 does not place again
                        HashSet<int> affectedDepths = new HashSet<int>();
                        PlaylistData[] tags = MovieDef.Tags[0];
                        for (int i = 0; i < tags.Length; i++)
                        {
                            // The packed value carries the depth in its high 16 bits, so shifting
                            // by 16 recovers it. MOVE and REMOVE tags give -1, which stays -1
                            // after the shift. Example: depth 3 with id 7 packs to 0x00030007 and
                            // shifts back to 3.
                            int depth = GetDepthIdOfReplaceOrAddTag(tags[i]) >> 16;
                            if (depth != -1)
                            {
                                affectedDepths.Add(depth);
                            }
                        }

                        // Children at depths that frame 0 places again are kept so their instances
                        // can be reused. Children not added by the playlist are left in place.
                        if (affectedDepths.Count > 0)
                        {
                            ClearUnaffected(affectedDepths);
                        }
                        else
                        {
                            // Frame 0 places nothing, so every playlist child is removed.
                            DisplayObject[] children = Children;
                            for (int i = children.Length - 1; i >= 0; i--)
                            {
                                if (children[i].AddedByPlaylist)
                                {
                                    RemoveChildAt(i);
                                }
                            }
                        }
                    }

                    // This runs after the cleanup, so frame 0's PLACE tags find the kept objects
                    // at their depths and can move them instead of creating new ones.
                    ExecuteFrameTags(CurrentFrame);
                    SetFrameScript(CurrentFrame);
                }
            }

            if (currentFrameScript != null)
            {
                // The script is cleared before it runs, so it fires once per arrival at the frame.
                FrameScript script = currentFrameScript;
                currentFrameScript = null;
                script(this);
            }
        }

        private void ClearUnaffected(HashSet<int> affectedDepths)
        {
            DisplayObject[] children = Children;
            // Walks from the end so that removing a child does not shift the indexes still to be
            // visited.
            for (int i = children.Length - 1; i >= 0; i--)
            {
                DisplayObject child = children[i];
                if (child.AddedByPlaylist && !affectedDepths.Contains(child.Depth))
                {
                    RemoveChildAt(i);
                }
            }
        }

        private void UpdateNeedsAdvanceInternal()
        {
            // NeedsAdvance stays true while anything is pending: a goto script, playback with a
            // definition, an armed frame script or an enter-frame handler.
            NeedsAdvance = gotoFrameScript != null || (IsPlaying && MovieDef != null) || currentFrameScript != null || internalEnterFrame != null;
            UpdateNeedsAdvance();
        }

        /// <summary>
        /// This hook is called after every NeedsAdvance recompute; the base version does nothing.
        /// </summary>
        [Obsolete("Use EnterFrame event instead")]
        protected virtual void UpdateNeedsAdvance() { }

        #region FastAccess members
        /// <summary>
        /// Time left until the next timeline step; it goes negative when a call's dt overshoots it.
        /// </summary>
        private TimeSpan timeAccumulator;
        #endregion
    }
}
