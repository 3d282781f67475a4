/*
 * Converts Cinematic objects to and from template trees built from TObject, TArray and TValue
 * nodes. ConvertToTemplate writes the time range, the clips, and the actor groups with their
 * tracks, and KeyframeToTObject serializes each keyframe, adding the mode and tangents for
 * interpolable ones. ConvertFromTemplate reads the same keys back into a new Cinematic. It stores
 * game object and property paths as strings instead of live objects. GetPath and GetProperty write
 * targets inside the owner's game object relative to it, using the __self__ marker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine.Templates
{
	internal class CinematicConverter : ITemplateConverter
	{
		/// <summary>
		/// Written in place of a game object path when the object is the owner's game object or
		/// lies below it; GetProperty then also drops the owner's path from property names.
		/// </summary>
		public const string __SELF__ = "__self__";

		public static TName VERSION = "Version";

		public static TName CLIPS = "Clips";

		public static TName CLIP = "Clip";

		public static TName CLIP_NAME = "Name";

		public static TName CLIP_TIME_BEGIN = "TimeBegin";

		public static TName CLIP_TIME_END = "TimeEnd";

		/// <summary>
		/// Has the same key text as CLIP_TIME_BEGIN, and it is also the key for each keyframe's
		/// time in both KeyframeToTObject and ConvertFromTemplate.
		/// </summary>
		public static TName CINEMATIC_TIME_BEGIN = "TimeBegin";

		public static TName CINEMATIC_TIME_END = "TimeEnd";

		public static TName CINEMATIC_ACTOR_GROUPS = "ActorGroups";

		public static TName ACTOR_GROUP_GAME_OBJECT = "GameObject";

		public static TName ACTOR_GROUP_TRACKS = "Tracks";

		public static TName TRACK_PROPERTY = "Property";

		public static TName TRACK_SUB_PROPERTY = "SubProperty";

		public static TName TRACK_KEYFRAMES = "Keyframes";

		public static TName KEYFRAME_VALUE = "Value";

		public static TName KEYFRAME_IS_CLIP = "IsClip";

		public static TName KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE = "InterpolationMode";

		public static TName KEYFRAME_INTERPOLABLE_IN_TANGENT = "InTangent";

		public static TName KEYFRAME_INTERPOLABLE_OUT_TANGENT = "OutTangent";

		/// <summary>
		/// Holds the keyframe's runtime class name, which ConvertFromTemplate compares with
		/// nameof(Keyframe) and nameof(KeyframeInterpolable).
		/// </summary>
		public static TName TYPE = "Type";

		/// <summary>
		/// True for Cinematic instances, including instances of subclasses.
		/// </summary>
		public bool CanConvertToTemplate(object sourceInstance)
		{
			return sourceInstance is Cinematic;
		}

		/// <summary>
		/// Casts without a check, so CanConvertToTemplate is expected to pass first; context is not
		/// used. Actor groups whose game object has no parent are left out, and a track without a
		/// SubProperty gets an empty string.
		/// </summary>
		public TNode ConvertToTemplate(object sourceInstance, TemplateContext context)
		{
			Cinematic cinematic = (Cinematic)sourceInstance;
			// ToArray makes a separate array, so the sort below leaves the cinematic's own clip
			// collection in its order.
			Clip[] clips = cinematic.Clips.ToArray();
			// Sorts by TimeBegin and breaks ties by Name. For example, clips (1.0, "B"), (0.5,
			// "C") and (1.0, "A") come out as C, A, B.
			Array.Sort(clips, (a,b) =>
			{
				if (a.TimeBegin < b.TimeBegin) return -1;
				if (a.TimeBegin > b.TimeBegin) return 1;
				return String.Compare(a.Name, b.Name);
			});
			/* Cinematic */
			return new TObject(
				/* Time */
				new TNode[] { new TValue(CINEMATIC_TIME_BEGIN, cinematic.TimeBegin), new TValue(CINEMATIC_TIME_END, cinematic.TimeEnd),
				/* Clips */
				new TArray(CLIPS, clips.Select(clip => 
					/*ClipObject*/ new TObject(
						new TValue(CLIP_NAME , clip.Name),
						new TValue(CLIP_TIME_BEGIN, clip.TimeBegin),
						new TValue(CLIP_TIME_END, clip.TimeEnd)
					)).ToArray()),
				/* Actor groups */
				new TArray(CINEMATIC_ACTOR_GROUPS, cinematic.ActorGroups.Where(ag => ag.GameObject.Parent != null).Select(actorGroup =>
					/* Actor group */
					new TObject(
						new TValue(ACTOR_GROUP_GAME_OBJECT, GetPath(cinematic.Owner, actorGroup.GameObject)),
						new TArray(ACTOR_GROUP_TRACKS, actorGroup.Tracks.Select(track =>
							/* Track */
							new TObject(
								new TValue(TRACK_PROPERTY, GetProperty(cinematic.Owner, track, false)),
								new TValue(TRACK_SUB_PROPERTY, track.SubProperty == null ? "" : GetProperty(cinematic.Owner, track, true)),
								new TArray(TRACK_KEYFRAMES, track.Keyframes.Select(kf => KeyframeToTObject(kf)).ToArray())
							)
						).ToArray()
						 )
					)
				).ToArray())
			});
		}

		/// <summary>
		/// Accepts Cinematic and any type derived from it.
		/// </summary>
		public bool IsTypeSupported(Type targetType)
		{
			return typeof(Cinematic).IsAssignableFrom(targetType);
		}

		/// <summary>
		/// Ignores sourceNode; only the target type decides.
		/// </summary>
		public bool CanConvertFromTemplate(Type targetType, TNode sourceNode)
		{
			return typeof(Cinematic).IsAssignableFrom(targetType);
		}

		/// <summary>
		/// Always builds a plain Cinematic, whatever targetType is. Missing numbers are read with a
		/// default of 0, and missing strings with a default of null.
		/// </summary>
		public object ConvertFromTemplate(Type targetType, TNode sourceNode, TemplateContext context)
		{
			Cinematic cinematic = new Cinematic();
			/* Time */
			cinematic.TimeBegin = sourceNode.Node(CINEMATIC_TIME_BEGIN).GetValue<float>(0);
			cinematic.TimeEnd = sourceNode.Node(CINEMATIC_TIME_END).GetValue<float>(0);
			/* Clips */
			foreach (TNode clipNode in sourceNode.Node(CLIPS).EmptyIfNull())
			{
				// Clips are added in template order, which ConvertToTemplate sorted by start time
				// and then name.
				cinematic.Clips.Add(new Clip
				{
					Name = clipNode.Node(CLIP_NAME).GetValue<string>(null),
					TimeBegin = clipNode.Node(CLIP_TIME_BEGIN).GetValue<float>(0),
					TimeEnd = clipNode.Node(CLIP_TIME_END).GetValue<float>(0)
				});
			}
			/* Actor groups */
			foreach (TNode actorGroupNode in sourceNode.Node(CINEMATIC_ACTOR_GROUPS).EmptyIfNull())
			{
				// The path may be __SELF__ when the group targeted the owner's own game object or
				// an object below it.
				string gameObjectPath = actorGroupNode.Node(ACTOR_GROUP_GAME_OBJECT).GetValue<string>(null);
				// The group is created with null as its second argument and keeps only the path
				// string read above.
				ActorGroup actorGroup = new ActorGroup(cinematic, null) { GameObjectPath = gameObjectPath };
				// Tracks is enumerated without EmptyIfNull, so each actor group entry is expected
				// to carry it, as ConvertToTemplate always writes it.
				foreach (TNode trackNode in actorGroupNode.Node(ACTOR_GROUP_TRACKS))
				{
					// Property paths stay strings here; SubPropertyPath is an empty string when
					// the saved track had no SubProperty.
					Track track = new Track(actorGroup)
					{
						PropertyPath = trackNode.Node(TRACK_PROPERTY).GetValue<string>(null),
						SubPropertyPath = trackNode.Node(TRACK_SUB_PROPERTY).GetValue<string>(null)
					};
					// Keyframes is also enumerated directly, so every track entry is expected to
					// include it.
					foreach (TNode keyframeNode in trackNode.Node(TRACK_KEYFRAMES))
					{
						Keyframe keyframe = null;
						string type = keyframeNode.Node(TYPE).GetValue<string>(null);
						// Keyframe times are stored under the TimeBegin key, which is the key
						// KeyframeToTObject writes.
						float time = keyframeNode.Node(CINEMATIC_TIME_BEGIN).GetValue<float>(0);
						// ConvertValue narrows stored double and long values back to float and
						// int.
						object value = ConvertValue(keyframeNode.Node(KEYFRAME_VALUE) as TValue);
						bool isClip = keyframeNode.Node(KEYFRAME_IS_CLIP).GetValue<bool>(false);
						// Only these two class names are recognized.
						switch (type)
						{
							case nameof(Keyframe):
								keyframe = new Keyframe(track, time, value, isClip);
								break;
							case nameof(KeyframeInterpolable):
								// Each tangent is a two-element array read as X and then Y, the
								// order KeyframeToTObject writes them in; a shorter array would
								// fail at the index.
								List<TNode> inTangentNodes = keyframeNode.Node(KEYFRAME_INTERPOLABLE_IN_TANGENT).ToList();
								List<TNode> outTangentNodes = keyframeNode.Node(KEYFRAME_INTERPOLABLE_OUT_TANGENT).ToList();
								keyframe = new KeyframeInterpolable(track, time, value)
                                {
									InterpolationMode = (KeyframeInterpolationMode)keyframeNode.Node(KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE).GetValue<int>(0),
									InTangent = new Vector2(inTangentNodes[0].GetValue<float>(0), inTangentNodes[1].GetValue<float>(0)),
									OutTangent = new Vector2(outTangentNodes[0].GetValue<float>(0), outTangentNodes[1].GetValue<float>(0))
								};
								break;
						}
						// Each keyframe is inserted at its stored time, in template order.
						track.InsertKeyframe(keyframe, time, true);
					}
					actorGroup.Tracks.Add(track);
				}
				cinematic.ActorGroups.Add(actorGroup);
			}
			return cinematic;
		}

		/// <summary>
		/// Walks go.ParentsAndSelf for the owner's game object. A match means go is that object or
		/// lies below it, and __SELF__ is returned; otherwise go.Path is returned.
		/// </summary>
		private string GetPath(CinematicComponent cinematicComponent, GameObject go)
		{
			if (go.ParentsAndSelf.Where(x => x == cinematicComponent.GameObject).Any())
			{
				return __SELF__;
			}
			return go.Path;
		}

		/// <summary>
		/// For targets under the owner, drops the owner's path plus one separator character from
		/// FullName. For example, owner path "Root/Cam" (8 characters) removes the first 9
		/// characters, so "Root/Cam/Light.Intensity" becomes "Light.Intensity". FullName must
		/// therefore begin with that path.
		/// </summary>
		private string GetProperty(CinematicComponent cinematicComponent, Track track, bool isSubProperty)
		{
			GameObject targetGameObject = track.ActorGroup.GameObject;
			PropertyReference propertyReference = isSubProperty ? track.SubProperty : track.Property;
			if (GetPath(cinematicComponent, targetGameObject) == __SELF__)
			{
				return propertyReference.FullName.Substring(cinematicComponent.GameObject.Path.Length + 1);
			}
			return propertyReference.FullName;
		}

		/// <summary>
		/// Type, time, Value and IsClip are always written; Type is the runtime class name, which
		/// ConvertFromTemplate must recognize to rebuild the keyframe.
		/// </summary>
		private TObject KeyframeToTObject(Keyframe kf)
		{
			TObject self = new TObject(
				new TValue(TYPE, kf.GetType().Name),
				new TValue(CINEMATIC_TIME_BEGIN, kf.TimeBegin),
				new TValue(KEYFRAME_VALUE, kf.Value),
				new TValue(KEYFRAME_IS_CLIP, kf.IsClip)
			);

			// Interpolable keyframes add the mode and two [X, Y] tangent arrays.
			if (kf is KeyframeInterpolable)
			{
				KeyframeInterpolable ki = kf as KeyframeInterpolable;
				self.Add(new TValue(KEYFRAME_INTERPOLABLE_INTERPOLATION_MODE, ki.InterpolationMode));
				self.Add(new TArray(KEYFRAME_INTERPOLABLE_IN_TANGENT, new TValue(ki.InTangent.X), new TValue(ki.InTangent.Y)));
				self.Add(new TArray(KEYFRAME_INTERPOLABLE_OUT_TANGENT, new TValue(ki.OutTangent.X), new TValue(ki.OutTangent.Y)));
			}
			return self;
		}

		/// <summary>
		/// Parses path as a PathQuery. It first tries the object-then-property form against
		/// instance cast to GameObject, then the component-then-property form against instance cast
		/// to Component. Returns the first match, or null when neither form is supported.
		/// </summary>
		public static PropertyReference CreatePropertyReferences(object instance, string path)
		{
			PathQuery query = new PathQuery(path);
			if (query.IsSupported(PathObjectType.Object, PathObjectType.Property))
			{
				return query.FindProperties(instance as GameObject).FirstOrDefault();
			}
			if (query.IsSupported(PathObjectType.Component, PathObjectType.Property))
			{
				return query.FindProperties(instance as Component).FirstOrDefault();
			}
			return null;
		}

		/// <summary>
		/// Narrows double to float and long to int with the invariant culture; other values pass
		/// through. For example, 2.5 becomes 2.5f and 7L becomes 7, while a long outside the int
		/// range makes Convert.ToInt32 throw an OverflowException.
		/// </summary>
		public static object ConvertValue(TValue value)
		{
			if (value.Value is double)
			{
				return Convert.ToSingle(value.Value, CultureInfo.InvariantCulture);
			}
			else if (value.Value is long)
			{
				return Convert.ToInt32(value.Value, CultureInfo.InvariantCulture);
			}
			else
			{
				return value.Value;
			}
		}
	}
}
