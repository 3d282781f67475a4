/*
 * Keyframes and the tracks that play them. A track binds to a property of its actor group's object
 * through stored paths, keeps its keyframes ordered by time, and on Play writes one value to that
 * property. KeyframeInterpolable tracks compute a float with constant, linear or cubic Bézier
 * interpolation between neighbouring keys. Other tracks step to the latest key at or before the
 * time and record it as CurrentKeyframe. The kind is decided by the first keyframe alone, and
 * InsertKeyframe keeps the time order that both kinds of evaluation and GetClosestKeyframe rely
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Keyframe with Time and Value
    /// </summary>
    public class Keyframe
    {
        /// <summary>
        /// Found by searching the track's list, so each read is linear, and the result is -1 if the
        /// keyframe is not in that list.
        /// </summary>
        public int Index
        {
            get
            {
                return Track.Keyframes.IndexOf(this);
            }
        }

        public float TimeBegin { get; set; }

        /// <summary>
        /// Interpolable tracks unbox this as float, so on those tracks it must hold a float.
        /// </summary>
        public object Value;

        public Track Track { get; set; }

        public bool IsClip { get; set; }

        public Keyframe()
        {
        }

        public Keyframe(Track track, float timeBegin, object value, bool isClip = false)
        {
            Track = track;
            TimeBegin = timeBegin;
            Value = value;
            IsClip = isClip;
        }

        /// <summary>
        /// IsClip is not copied, so it stays false in the copy.
        /// </summary>
        public Keyframe(Keyframe kf)
        {
            Track = kf.Track;
            TimeBegin = kf.TimeBegin;
            Value = kf.Value;
        }

        public Keyframe Clone()
        {
            // A shallow copy: it shares Value and Track, copies IsClip, and for
            // KeyframeInterpolable also copies the tangents and the mode.
            return MemberwiseClone() as Keyframe;
        }
    }

    /// <summary>
    /// Keyframe with Time and Value
    /// </summary>
    public class KeyframeInterpolable : Keyframe
    {
        /// <summary>
        /// Used directly as the Bézier control points P1 and P2 in (time, value) space, not as
        /// offsets from the key.
        /// </summary>
        public Vector2 InTangent;
        public Vector2 OutTangent;

        /// <summary>
        /// AutomaticTangents falls into the Bézier branch of EvaluateKeyframes, as does any mode
        /// other than Constant or Linear.
        /// </summary>
        protected KeyframeInterpolationMode interpolationMode = KeyframeInterpolationMode.AutomaticTangents;
        public KeyframeInterpolationMode InterpolationMode { get { return interpolationMode; } set { interpolationMode = value; } }

        public KeyframeInterpolable(Track track, float timeBegin, object value) : 
            base(track, timeBegin, value, false)
        {
        }

        public KeyframeInterpolable(KeyframeInterpolable keyframe) : base(keyframe) 
        {
            InTangent = keyframe.InTangent;
            OutTangent = keyframe.OutTangent;
            interpolationMode = keyframe.interpolationMode;
        }
    }

    public class Track
    {
        public ActorGroup ActorGroup { get; protected set; }

        public Ixtarex.Util.PropertyReference Property
        {

            get;
            set;
        }

        public Ixtarex.Util.PropertyReference SubProperty
        {
            get;
            set;
        }

        public List<Keyframe> Keyframes { get; protected set; } = new List<Keyframe>();

        public string PropertyPath;

        public string SubPropertyPath;

        /// <summary>
        /// Updated only by stepped playback; interpolable playback leaves it unchanged.
        /// </summary>
        public Keyframe CurrentKeyframe;

        public Track()
        {
        }

        public Track(ActorGroup actorGroup)
        {
            ActorGroup = actorGroup;
        }

        /// <summary>
        /// Binds Property and SubProperty from their paths when they are missing, and fills in
        /// empty paths from bound references. A failed lookup keeps the old path. Returns whether
        /// Property is bound; a SubProperty that fails to bind does not change the result.
        /// </summary>
        public bool CreatePropertyReferences(bool forceReset = false)
        {
            if (forceReset)
            {
                Property = null;
                SubProperty = null;
            }

            if (Property == null && !String.IsNullOrEmpty(PropertyPath))
            {
                Property = Templates.CinematicConverter.CreatePropertyReferences(ActorGroup.GameObject, PropertyPath);
                PropertyPath = Property?.FullName ?? PropertyPath;
            }

            if (Property != null && String.IsNullOrEmpty(PropertyPath))
            {
                PropertyPath = Property.FullName;
            }

            if (SubProperty == null &&
                !String.IsNullOrEmpty(SubPropertyPath))
            {
                SubProperty = Templates.CinematicConverter.CreatePropertyReferences(ActorGroup.GameObject, SubPropertyPath);
                SubPropertyPath = SubProperty?.FullName ?? SubPropertyPath;
            }

            if (SubProperty != null && String.IsNullOrEmpty(SubPropertyPath))
            {
                SubPropertyPath = SubProperty.FullName;
            }

            return Property != null;
        }

        public void Play(float time)
        {
            if (Keyframes.Count == 0)
                return;

            // The first keyframe decides how the whole track is played.
            if (Keyframes[0] is KeyframeInterpolable)
                PlayInterpolableAt(time);
            else
                PlayNonInterpolableAt(time);
        }

        public void PlayInterpolateOnly(float time)
        {
            if (Keyframes.Count == 0)
                return;

            if (Keyframes[0] is KeyframeInterpolable)
                PlayInterpolableAt(time);
        }

        public void PlayNonInterpolateOnly(float time)
        {
            if (Keyframes.Count == 0)
                return;

            if (!(Keyframes[0] is KeyframeInterpolable))
                PlayNonInterpolableAt(time);
        }

        /// <summary>
        /// Computes the interpolated value at the time without writing it.
        /// </summary>
        public float Simulate(float time)
        {
            return PlayInterpolableAt(time, false);
        }

        private float PlayInterpolableAt(float time, bool commitValue = true)
        {
            if (Keyframes.Count == 0)
                return float.NaN;

            float newValue = float.NaN;

            // Times at or before the first key hold the first value, and times at or after the
            // last key hold the last value.
            if (time <= Keyframes.First().TimeBegin)
            {
                newValue = (float)Keyframes.First().Value;
            }
            else if (time >= Keyframes.Last().TimeBegin)
            {
                newValue = (float)Keyframes.Last().Value;
            }
            else if (Keyframes.Count >= 2)
            {
                Keyframe k1, k2;
                if (GetClosestKeyframe(time, out k1, out k2))
                {
                    newValue = EvaluateKeyframes(k1 as KeyframeInterpolable, k2 as KeyframeInterpolable, time);
                }
            }

            // NaN is never written to the property.
            if (float.IsNaN(newValue))
                commitValue = false;

            if (commitValue)
            {
                // With a sub-property, such as an X component, the value goes to it instead of the
                // whole property.
                if (SubProperty == null)
                    Property.SetValue(newValue);
                else
                    SubProperty.SetValue(newValue);
            }

            return newValue as float? ?? float.NaN;

        }

        private void PlayNonInterpolableAt(float time)
        {
            if (Keyframes.Count == 0)
                return;

            Keyframe newKeyframe = null;

            // Scans backwards for the last key at or before the time, which relies on sorted
            // order: keys at 0, 2 and 5 with a time of 3 give the key at 2.
            for (int i = Keyframes.Count - 1; i >= 0; i--)
            {
                if (Keyframes[i].TimeBegin <= time)
                {
                    newKeyframe = Keyframes[i];
                    break;
                }
            }

            if (newKeyframe != null)
            {
                // Writes only when the key changes, so later frames on the same key do not
                // overwrite the property again.
                if (newKeyframe != CurrentKeyframe)
                {
                    Property.SetValue(newKeyframe.Value);
                    CurrentKeyframe = newKeyframe;
                }
            }
            else
            {
                // Before the first key nothing is written, and CurrentKeyframe becomes null, which
                // makes ActorGroup skip clip playback.
                CurrentKeyframe = null;
            }

            return;
        }

        /// <summary>
        /// Gets the closest keyframe.
        /// </summary>
        /// <returns><c>true</c>, if closest keyframe was found, <c>false</c> otherwise.</returns>
        /// <param name="time">Time.</param>
        /// <param name="kf1">Kf1.</param>
        /// <param name="kf2">Kf2.</param>
        public bool GetClosestKeyframe(float time, out Keyframe kf1, out Keyframe kf2)
        {
            kf1 = kf2 = null;

            if (Keyframes.Count < 2)
                return false;

            // Takes the first key from index 1 whose time is at or after the given time, together
            // with the key before it. Keys at 0, 2 and 5 with a time of 3 give (2, 5); a time
            // after the last key gives false.
            for (int i = 1; i < Keyframes.Count; i++)
            {
                if (time <= Keyframes[i].TimeBegin)
                {
                    kf1 = Keyframes[i - 1];
                    kf2 = Keyframes[i];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Reused by EvaluateKeyframes and GetTangent, which overwrite its four points on every
        /// call.
        /// </summary>
        readonly CubicBezier cubicBezier = new CubicBezier();

        public float EvaluateKeyframes(KeyframeInterpolable k1, KeyframeInterpolable k2, float time)
        {
            if (time <= k1.TimeBegin)
            {
                return (float)k1.Value;
            }
            else if (time >= k2.TimeBegin)
            {
                return (float)k2.Value;
            }

            // The mode of the earlier key governs the whole segment.
            switch (k1.InterpolationMode)
            {
                case KeyframeInterpolationMode.Constant:
                    // Inside the segment the time is always below k2's, so this holds k1's value.
                    return (float)(time < k2.TimeBegin ? k1.Value : k2.Value);
                case KeyframeInterpolationMode.Linear:
                    {
                        // With k1 at (2, 10) and k2 at (6, 30), a time of 3 gives t = 0.25 and a
                        // value of 15.
                        float t = (time - k1.TimeBegin) / (k2.TimeBegin - k1.TimeBegin);
                        return (float)k1.Value + ((float)k2.Value - (float)k1.Value) * t;
                    }
                default:
                    // The end points are the keys in (time, value) space; P1 is k1's out tangent
                    // and P2 is k2's in tangent.
                    cubicBezier.P0 = new Vector2(k1.TimeBegin, (float)k1.Value);
                    cubicBezier.P1 = new Vector2(k1.OutTangent.X, k1.OutTangent.Y);
                    cubicBezier.P2 = new Vector2(k2.InTangent.X, k2.InTangent.Y);
                    cubicBezier.P3 = new Vector2(k2.TimeBegin, (float)k2.Value);
                    return cubicBezier.GetY(time);
            }
        }

        public Vector2 GetTangent(KeyframeInterpolable k1, KeyframeInterpolable k2, float time)
        {
            // The fraction of the segment, unclamped, passed as the curve parameter: keys at 2 and
            // 6 with a time of 3 give 0.25.
            float t = (time - k1.TimeBegin) / (k2.TimeBegin - k1.TimeBegin);
            cubicBezier.P0 = new Vector2(k1.TimeBegin, (float)k1.Value);
            cubicBezier.P1 = new Vector2(k1.OutTangent.X, k1.OutTangent.Y);
            cubicBezier.P2 = new Vector2(k2.InTangent.X, k2.InTangent.Y);
            cubicBezier.P3 = new Vector2(k2.TimeBegin, (float)k2.Value);
            return cubicBezier.GetTangentValue(t);
        }

        public virtual void InsertKeyframe(Keyframe kf, float time, bool fixFirstKey = false)
        {
            // Inserts at the position computed from the time.
            Keyframes.Insert(GetLogicalKeyframeIndex(kf, time), kf);
        }

        /// <summary>
        /// Counts the keys other than kf whose time is at or before the given time, so a new key
        /// goes after any keys with an equal time: keys at 0, 2 and 5 with a time of 2 give 2.
        /// Skipping kf lets a key already in the list compute its own new position.
        /// </summary>
        public int GetLogicalKeyframeIndex(Keyframe kf, float time)
        {
            int index = 0;
            foreach (var keyframe in Keyframes)
            {
                if (kf != keyframe && time >= keyframe.TimeBegin)
                    index++;
            }
            return index;
        }
    }
}
