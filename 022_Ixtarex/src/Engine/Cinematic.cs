/*
 * Holds the data of a cinematic: a time range, named clips and actor groups, each of which owns
 * tracks of keyframes. AllTracks and AllKeyframes flatten this hierarchy lazily. Lookup helpers
 * find an actor group by object or by name, and find the X, Y and Z tracks of a transform
 * property. Editing events for groups, tracks, keyframes and clips are raised only through the
 * On... methods, and EnableRaiseEvent can silence them all. The owning CinematicComponent reads
 * the time range and the groups when it plays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Class containing all data related to a cinematic
    /// </summary>
    public class Cinematic
    {
        /// <summary>
        /// The full range in seconds, 0 to 30 by default. CinematicComponent.TimeBegin and TimeEnd
        /// read and write these fields directly.
        /// </summary>
        public float TimeBegin = 0;

        public float TimeEnd = 30;

        /// <summary>
        /// Set by CinematicComponent when it creates or is given this cinematic.
        /// </summary>
        public CinematicComponent Owner;

        public List<Clip> Clips = new List<Clip>();

        public List<ActorGroup> ActorGroups = new List<ActorGroup>();

        /// <summary>
        /// Evaluated again on each enumeration, so it reflects the current lists of groups and
        /// tracks.
        /// </summary>
        public IEnumerable<Track> AllTracks
        {
            get
            {
                return ActorGroups.SelectMany(ag => ag.Tracks);
            }
        }

        public IEnumerable<Keyframe> AllKeyframes
        {
            get
            {
                return AllTracks.SelectMany(t => t.Keyframes);
            }
        }

        /// <summary>
        /// When false, every On... method returns without calling handlers.
        /// </summary>
        public bool EnableRaiseEvent = true;

        public ActorGroup FindActor(GameObject gameObject)
        {
            // Returns the first group whose object equals the given one, or null. Because the
            // comparison uses ==, passing null matches a group that has no bound object.
            return ActorGroups.Where(actor => actor.GameObject == gameObject).FirstOrDefault();
        }

        public ActorGroup FindActor(string name)
        {
            // Returns the first group whose object has this name, or null if none does.
            return ActorGroups.Where(actor => actor.GameObject.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Gathers the given object's tracks whose property name equals the transform name, then
        /// picks the tracks whose sub-property is X, Y or Z. A missing component leaves null in
        /// that slot of the tuple.
        /// </summary>
        protected Tuple<Track, Track, Track> GetTransformTrack(GameObject gameObject, string transform)
        {
            IEnumerable<Track> transformTracks = ActorGroups
                .Where(actorGroup => actorGroup.GameObject == gameObject)
                .SelectMany(actorGroup => actorGroup.Tracks, (actorGroup, track) => new { actorGroup, track })
                    .Where(a => a.track.Property.Name == transform)
                    .Select(a => a.track);

            // The lazy query runs once per component, so it is evaluated three times.
            return Tuple.Create(transformTracks.Where(t => t.SubProperty.Name == "X").FirstOrDefault(), transformTracks.Where(t => t.SubProperty.Name == "Y").FirstOrDefault(), transformTracks.Where(t => t.SubProperty.Name == "Z").FirstOrDefault());
        }

        public Tuple<Track, Track, Track> GetLocalPositionTrack(GameObject gameObject)
        {
            return GetTransformTrack(gameObject, "LocalPosition");
        }

        public Tuple<Track, Track, Track> GetLocalRotationTrack(GameObject gameObject)
        {
            return GetTransformTrack(gameObject, "LocalRotation");
        }

        public Tuple<Track, Track, Track> GetLocalScaleTrack(GameObject gameObject)
        {
            return GetTransformTrack(gameObject, "LocalScale");
        }

        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupAdded;
        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupRemoved;
        public event EventHandler<CinematicEvent<ActorGroup>> ActorGroupChanged;
        public event EventHandler<CinematicEvent<Track>> TrackAdded;
        public event EventHandler<CinematicEvent<Track>> TrackRemoved;
        public event EventHandler<CinematicEvent<Keyframe>> KeyframeAdded;
        public event EventHandler<CinematicEvent<Keyframe>> KeyframeRemoved;
        /// <summary>
        /// Raised by OnKeyframeModified.
        /// </summary>
        public event EventHandler<CinematicEvent<Keyframe>> KeyframeMoved;
        public event EventHandler<CinematicEvent<Clip>> ClipAdded;
        public event EventHandler<CinematicEvent<Clip>> ClipRemoved;
        public event EventHandler<CinematicEvent<Clip>> ClipModified;

        /// <summary>
        /// Drops the event when raising is disabled or when no handler is attached.
        /// </summary>
        private void RaiseEvent<TEventArgs>(EventHandler<TEventArgs> eventHandler, object source, TEventArgs e)
        {
            if (EnableRaiseEvent && eventHandler != null)
                eventHandler(source, e);
        }

        public void OnActorGroupAdded(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupAdded, source, e);
        }
        public void OnActorGroupRemoved(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupRemoved, source, e);
        }
        public void OnActorGroupChanged(object source, CinematicEvent<ActorGroup> e)
        {
            RaiseEvent(ActorGroupChanged, source, e);
        }

        public void OnTrackAdded(object source, CinematicEvent<Track> e)
        {
            RaiseEvent(TrackAdded, source, e);
        }
        public void OnTrackRemoved(object source, CinematicEvent<Track> e)
        {
            RaiseEvent(TrackRemoved, source, e);
        }

        public void OnKeyframeAdded(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeAdded, source, e);
        }
        public void OnKeyframeRemoved(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeRemoved, source, e);
        }
        public void OnKeyframeModified(object source, CinematicEvent<Keyframe> e)
        {
            RaiseEvent(KeyframeMoved, source, e);
        }

        public void OnClipAdded(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipAdded, source, e);
        }
        public void OnClipRemoved(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipRemoved, source, e);
        }
        public void OnClipModified(object source, CinematicEvent<Clip> e)
        {
            RaiseEvent(ClipModified, source, e);
        }
    }
}
