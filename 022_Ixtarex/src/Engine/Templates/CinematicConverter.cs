/*
 * Converts a Cinematic to and from a template node tree. ConvertToTemplate writes the time range,
 * the clips sorted by start time and then name, and the actor groups with their tracks and
 * keyframes. Game objects at or under the owner's game object are stored as the __self__ marker,
 * and their property paths are stored relative to the owner. ConvertFromTemplate rebuilds clips,
 * actor groups and tracks that hold only these path strings, choosing each keyframe class from its
 * stored type name. ConvertValue narrows template numbers to float and int.
 */
using Ixtarex.Templates;
using System;
using System.Linq;
using System.Globalization;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.IO;

namespace Ixtarex.Engine.Templates
{
    internal class CinematicConverter : ITemplateConverter
    {
        /// <summary>
        /// Template field names. The clip and cinematic time keys share the same text, and
        /// keyframes store their time under CINEMATIC_TIME_BEGIN as well.
        /// </summary>
        public static TName VERSION = (TName)"Version";
        public static TName CLIPS = (TName)"Clips";
        public static TName CLIP = (TName)"Clip";
        public static TName CLIP_NAME = (TName)"Name";
        public static TName CLIP_TIME_BEGIN = (TName)"TimeBegin";
        public static TName CLIP_TIME_END = (TName)"TimeEnd";

        public static TName CINEMATIC_TIME_BEGIN = (TName)"TimeBegin";
        public static TName CINEMATIC_TIME_END = (TName)"TimeEnd";
        public static TName CINEMATIC_ACTOR_GROUPS = (TName)"ActorGroups";

        public static TName ACTOR_GROUP_GAME_OBJECT = (TName)"GameObject";
        public static TName ACTOR_GROUP_TRACKS = (TName)"Tracks";

        public static TName TRACK_PROPERTY = (TName)"Property";
        public static TName TRACK_SUB_PROPERTY = (TName)"SubProperty";
        public static TName TRACK_KEYFRAMES = (TName)"Keyframes";

        public static TName KEYFRAME_VALUE = (TName)"Value";
        public static TName KEYFRAME_IS_CLIP = (TName)"IsClip";

        public static TName KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE = (TName)"InterpolationMode";
        public static TName KEYFRAME_INTERPOLABLE_IN_TANGENT = (TName)"InTangent";
        public static TName KEYFRAME_INTERPOLABLE_OUT_TANGENT = (TName)"OutTangent";

        public static TName TYPE = (TName)"Type";
        public static TName NEW_TYPE = (TName)"@type";

        /// <summary>
        /// Stored instead of a path when an actor group's game object is the owner's game object or
        /// one of its descendants.
        /// </summary>
        public const string __SELF__ = "__self__";

        #region ITemplateConverter implementation
        public bool CanConvertToTemplate(object sourceInstance)
        {
            return sourceInstance is Cinematic;
        }

        public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
        {
            var cinematic = (Cinematic)sourceInstance;

            var clipsArray = cinematic.Clips.ToArray();
            // Orders clips by start time, breaking ties by name. For example, (B,0), (A,0), (C,-1)
            // become C, A, B.
            Array.Sort(clipsArray, (a, b) => {
                if (a.TimeBegin < b.TimeBegin) return -1;
                if (a.TimeBegin > b.TimeBegin) return 1;
                return string.Compare(a.Name, b.Name);
            });

            // Actor groups whose game object has no parent are left out. A null SubProperty is
            // saved as an empty string.
            return new TObject(new TNode[]{
                    new TValue(CINEMATIC_TIME_BEGIN, cinematic.TimeBegin),
                    new TValue(CINEMATIC_TIME_END, cinematic.TimeEnd),
                    new TArray(CLIPS, clipsArray.Select(clip => new TObject(new TValue(CLIP_NAME, clip.Name), new TValue(CLIP_TIME_BEGIN, clip.TimeBegin), new TValue(CLIP_TIME_END, clip.TimeEnd))).ToArray()),
                    new TArray(CINEMATIC_ACTOR_GROUPS,cinematic.ActorGroups.Where(ag => ag.GameObject.Parent != null).Select(actorGroup => new TObject(new TNode[]{
                            new TValue(ACTOR_GROUP_GAME_OBJECT, GetPath(cinematic.Owner, actorGroup.GameObject)),
                            new TArray(ACTOR_GROUP_TRACKS, actorGroup.Tracks.Select(track => (new TObject(new TNode[]{
                                    new TValue(TRACK_PROPERTY, GetProperty(cinematic.Owner, track, false)), 
                                    new TValue(TRACK_SUB_PROPERTY, track.SubProperty == null ? "" : GetProperty(cinematic.Owner, track, true)),
                                    new TArray(TRACK_KEYFRAMES, track.Keyframes.Select(kf => KeyframeToTObject(kf)).ToArray())
                            }))).ToArray())
                    })).ToArray())
                });
        }

        public bool IsTypeSupported(Type targetType)
        {
            return typeof(Cinematic).IsAssignableFrom(targetType);
        }

        public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
        {
            // Accepts Cinematic and its subclasses, but ConvertFromTemplate always builds a plain
            // Cinematic whatever targetType is.
            return typeof(Cinematic).IsAssignableFrom(targetType);
        }

        public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
        {
            var cinematic = new Cinematic {
                TimeBegin = sourceNode.Node(CINEMATIC_TIME_BEGIN).GetValue(0f),
                TimeEnd = sourceNode.Node(CINEMATIC_TIME_END).GetValue(0f)
            };

            // A missing Clips node yields no clips.
            foreach (var tClip in sourceNode.Node(CLIPS).EmptyIfNull())
            {
                cinematic.Clips.Add(new Clip {
                    Name = tClip.Node(CLIP_NAME).GetValue(default(string)),
                    TimeBegin = tClip.Node(CLIP_TIME_BEGIN).GetValue(0f),
                    TimeEnd = tClip.Node(CLIP_TIME_END).GetValue(0f)
                });
            }

            foreach (var tActorGroup in sourceNode.Node(CINEMATIC_ACTOR_GROUPS).EmptyIfNull())
            {
                var path = tActorGroup.Node(ACTOR_GROUP_GAME_OBJECT).GetValue(default(string));

                // The group holds only the stored path, possibly __self__; no game object is
                // looked up here.
                var actorGroup = new ActorGroup(cinematic, null) { GameObjectPath = path };

                foreach (var tTrack in tActorGroup.Node(ACTOR_GROUP_TRACKS))
                {
                    var propertyPath = tTrack.Node(TRACK_PROPERTY).GetValue(default(string));
                    var subPropertyPath = tTrack.Node(TRACK_SUB_PROPERTY).GetValue(default(string));

                    // The property paths stay strings and are relative to the owner when the group
                    // path is __self__.
                    var track = new Track(actorGroup){
                        PropertyPath = propertyPath,
                        SubPropertyPath = subPropertyPath
                    };

                    foreach (var tKeyframe in tTrack.Node(TRACK_KEYFRAMES))
                    {
                        Keyframe keyframe = null;

                        // Node(NEW_TYPE)?. yields null when "@type" is absent, so the older "Type"
                        // key is used instead.
                        var type = tKeyframe.Node(NEW_TYPE)?.GetValue(default(string)) ?? tKeyframe.Node(TYPE).GetValue(default(string));
                        var timeBegin = tKeyframe.Node(CINEMATIC_TIME_BEGIN).GetValue(0f);
                        // Numbers come back narrowed by ConvertValue, for example a double 2.5
                        // becomes the float 2.5f.
                        var value = ConvertValue(tKeyframe.Node(KEYFRAME_VALUE) as TValue);
                        var isClip = tKeyframe.Node(KEYFRAME_IS_CLIP).GetValue(false);

                        // The cases match the class names that KeyframeToTObject writes via
                        // GetType().Name. Any other name leaves keyframe null, and that null is
                        // still passed to InsertKeyframe.
                        switch (type) {
                            case nameof(Keyframe):
                            keyframe = new Keyframe(track, timeBegin, value, isClip);
                            break;

                            case nameof(KeyframeInterpolable):
                            // Tangents are read as two-element arrays [X, Y], the layout
                            // KeyframeToTObject writes.
                            var inTangent = tKeyframe.Node(KEYFRAME_INTERPOLABLE_IN_TANGENT).ToList();
                            var outTangent = tKeyframe.Node(KEYFRAME_INTERPOLABLE_OUT_TANGENT).ToList();
                            keyframe = new KeyframeInterpolable(track, timeBegin, value) {
                                InterpolationMode = GetInterpolationValue(tKeyframe.Node(KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE)),
                                InTangent = new Vector2(inTangent[0].GetValue(0f), inTangent[1].GetValue(0f)),
                                OutTangent = new Vector2(outTangent[0].GetValue(0f), outTangent[1].GetValue(0f))
                            };
                            break;

                            default:
                            break;
                        }

                        track.InsertKeyframe(keyframe, timeBegin, true);
                    }   

                    actorGroup.Tracks.Add(track);
                }

                cinematic.ActorGroups.Add(actorGroup);
            }

            return cinematic;
        }

        private KeyframeInterpolationMode GetInterpolationValue(TNode node)
        {
            // The name form is tried first, so "Linear" gives Linear. Otherwise a number is read:
            // 1 gives Linear, and a missing value falls to -1 and throws IOException. Other
            // numbers are cast directly.
            string interpolationModeString = node.GetValue<string>(null);
            KeyframeInterpolationMode result;
            if (interpolationModeString != null && Enum.TryParse(interpolationModeString, out result))
                return result;

            int modeNumber = node.GetValue<int>(-1);
            if (modeNumber == -1)
                throw new IOException();

            return (KeyframeInterpolationMode)modeNumber;
        }

        private string GetPath(CinematicComponent cinematicComponent, GameObject go)
        {
            var parentsIncludingSelf = go.ParentsAndSelf;
            // True when go is the owner's game object or a descendant of it, since ParentsAndSelf
            // includes go itself.
            var gameObjectIsGO = parentsIncludingSelf.Where(x => x == cinematicComponent.GameObject).Any();

            return gameObjectIsGO ? __SELF__ : go.Path;
        }

        private string GetProperty(CinematicComponent cinematicComponent, Track track, bool isSubProperty)
        {
            GameObject gameObject = track.ActorGroup.GameObject;

            PropertyReference property = isSubProperty ? track.SubProperty : track.Property;

            // For objects at or under the owner, the owner's path plus its trailing '/' is cut
            // from the front. For example, owner path "Root/Cam" (8 chars) removes 9 characters,
            // so "Root/Cam/Lens.Fov" becomes "Lens.Fov".
            if (GetPath(cinematicComponent, gameObject) == __SELF__)
                return property.FullName.Substring(cinematicComponent.GameObject.Path.Length + 1); //add 1 for last '/' character
            else
                return property.FullName;
        }

        private TObject KeyframeToTObject(Keyframe kf)
        {
            // The class name goes under "@type" so that ConvertFromTemplate can pick the keyframe
            // class; the value is stored as is.
            var keyframeTObject = new TObject(new TNode[]{
                    new TValue(NEW_TYPE, kf.GetType().Name),
                    new TValue(CINEMATIC_TIME_BEGIN, kf.TimeBegin),
                    new TValue(KEYFRAME_VALUE, kf.Value),
                    new TValue(KEYFRAME_IS_CLIP, kf.IsClip)
            });
            // Interpolable keyframes add the mode by name and each tangent as an [X, Y] array.
            if (kf is KeyframeInterpolable)
            {
                var kf_i = kf as KeyframeInterpolable;
                keyframeTObject.Add(new TValue(KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE, kf_i.InterpolationMode.ToString()));
                keyframeTObject.Add(new TArray(KEYFRAME_INTERPOLABLE_IN_TANGENT, new TNode[] { new TValue(kf_i.InTangent.X), new TValue(kf_i.InTangent.Y) }));
                keyframeTObject.Add(new TArray(KEYFRAME_INTERPOLABLE_OUT_TANGENT, new TNode[] { new TValue(kf_i.OutTangent.X), new TValue(kf_i.OutTangent.Y) }));
            }
            return keyframeTObject;
        }

        #endregion

        /// <summary>
        /// Tries a path of game object plus property first, then component plus property, and takes
        /// the first match. A path that supports neither returns null.
        /// </summary>
        public static PropertyReference CreatePropertyReferences(object instance, string path)
        {
            PathQuery path_query = new PathQuery(path);
            if (path_query.IsSupported(PathObjectType.Object, PathObjectType.Property))
                return path_query.FindProperties(instance as GameObject).FirstOrDefault();

            if (path_query.IsSupported(PathObjectType.Component, PathObjectType.Property))
                return path_query.FindProperties(instance as Component).FirstOrDefault();

            return null;
        }

        public static object ConvertValue(TValue value)
        {
            // Template numbers arrive as double or long and are narrowed to float and int; other
            // values pass through unchanged. A long outside int range makes Convert.ToInt32 throw
            // OverflowException.
            if (value.Value is double)
            {
                return Convert.ToSingle(value.Value, CultureInfo.InvariantCulture);
            }
            else if (value.Value is long)
            {
                return Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);

            }
            return value.Value;
        }
    }
}
