/*
 * Groups the tracks that animate one game object and plays them at a given time. Play runs in two
 * passes: every track first writes its value for the time, which also updates CurrentKeyframe on
 * stepped tracks, and then clip keyframes on playable instances get the time elapsed since their
 * clip began, while sub-cinematics get the absolute time. ResolveGameObject binds the group to an
 * object found from a stored path and keeps that path in step with the object it found.
 * CinematicComponent resolves groups this way before their tracks resolve properties.
 */
using System.Collections.Generic;

namespace Ixtarex.Engine
{
    /// <summary>
    /// ActorGroup represents all the tracks that are associated to a given game object
    /// </summary>
    public class ActorGroup
    {
        public Cinematic Cinematic{get; protected set;}

        public List<Track> Tracks { get; protected set; } = new List<Track>();

        public GameObject GameObject { get; set; }
        /// <summary>
        /// Path used to find the object when GameObject is null. The value "__self__" stands for
        /// the root passed to ResolveGameObject.
        /// </summary>
        public string GameObjectPath;

        public ActorGroup()
        {
        }

        public ActorGroup(Cinematic cinematic,GameObject gameObject=null)
        {
            this.Cinematic=cinematic;
            this.GameObject = gameObject;
        }

        /// <summary>
        /// Play all tracks at the specified time. This method calls Track.Play for each track.
        /// </summary>
        /// <param name="time">Time in seconds.</param>
        public void Play(float time)
        {
            // The first loop must finish before the second, because the second reads
            // CurrentKeyframe, which Track.Play sets.
            var tracks = Tracks;
            foreach (Track track in tracks)
            {
                track.Play(time);
            }
            foreach (Track track in tracks)
            {
                if(track.Property.Instance is ICinematicPlayable &&
                    track.CurrentKeyframe != null && track.CurrentKeyframe.IsClip)
                {
                    object instance = track.Property.Instance;
                    var playable = instance as ICinematicPlayable;

                    if (playable.Active)
                    {
                        if (instance is IAnimator)
                        {
                            var animator = instance as IAnimator;
                            // Time local to the clip: a clip keyframe at 4 s played at 6.5 s gives
                            // t = 2.5.
                            float t = time - track.CurrentKeyframe.TimeBegin;

                            if (animator.Loop)
                            {
                                // The clip length is divided by 1000 before the modulo, so a
                                // length of 2000 wraps a t of 2.5 to 0.5.
                                t %= animator.CurrentClipLength / 1000f;
                            }

                            playable.Play(time, t);
                        }
                        else
                        {
                            playable.Play(time, time - track.CurrentKeyframe.TimeBegin);
                        }
                    }
                }

                // This runs whether or not the clip test above passed, and it seeks the
                // sub-cinematic with the absolute time, not with clip-relative time.
                if(track.Property.Instance is SubCinematicComponent)
                    (track.Property.Instance as SubCinematicComponent).Play(time);
            }
        }

        /// <summary>
        /// Lazily yields every track whose property has this name; one property can have several
        /// tracks, for example one per X, Y and Z sub-property.
        /// </summary>
        public IEnumerable<Track> FindProperty(string name)
        {
            var tracks = Tracks;
            foreach (Track track in tracks)
            {
                if (track.Property.Name == name) yield return track;
            }
        }

        public bool ResolveGameObject(GameObject root, bool forceReset=false)
        {
            if (forceReset)
                GameObject = null;

            // The path of a bound object is preferred, so the object is looked up again.
            // forceReset clears the object first, so the stored path is used instead.
            string path = GameObject?.Path ?? GameObjectPath;

            // Apart from "__self__", the lookup starts at the world root, not at the given root.
            GameObject gameObject = path == "__self__" ? root : root.World.Root.FindObject(path);

            GameObject = gameObject;
            // If no object is found, the old path is kept so that a later resolve can try it
            // again; a false result makes the caller drop the group.
            GameObjectPath = GameObject?.Path ?? path;
            
            return GameObject != null;
        }
    }
}
