/*
 * Gives AnimationBinderComponent's fields and properties small integer tokens, so callers can read
 * and write them by number instead of through reflection. GetFastToken turns a (type, member name)
 * key into a token. On first use it builds the shared name-to-token map, and it tags each result
 * with the inheritance level in bits 24 and up. Names the map lacks are passed to
 * BaseAnimatorComponent.GetFastAccessToken one level higher. SetFastValue and GetFastValue then
 * dispatch on the token. At level 0 a switch picks a member of this class, and any other level is
 * handed to the base with the level reduced by one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    public partial class AnimationBinderComponent : IFastAccess
    {
        /// <summary>
        /// Created once on first lookup, under the method's Synchronized lock.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Level 0 targets this class. Higher levels are passed to the base with the level reduced
        /// by one.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // Level counts steps up the inheritance chain. With level 2 the base is called with
            // level 1, and so on down to the class that sees 0.
            if (level != 0)
            {
                // The return keeps a base-level call from also running this class's switch.
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }

            // Each cast unboxes value to the member's exact type, so a value of another type
            // throws InvalidCastException. For example, token 29 (TimeMS) needs a boxed float, and
            // a boxed double fails. Null also throws for the bool, int and float members, but it
            // is accepted for the list, dictionary, delegate, component and string members.
            switch (token)
            {
                // Tokens for read-only members. Writing them has no effect.
                case 12:
                    break;
                case 13:
                    break;
                case 14:
                    break;
                case 21:
                    break;
                case 25:
                    break;
                case 26:
                    break;
                case 28:
                    break;
                case 30:
                    break;

                /** Fields for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                case 1:
                    // Tokens 1 to 11 assign fields directly and so skip any logic in the matching
                    // properties. For example, token 4 sets loop, while tokens 23 and 32 go
                    // through the Loop and Loop_private setters.
                    isCreated = (bool)value;
                    break;
                case 2:
                    filenames = (List<string>)value;
                    break;
                case 3:
                    currentClip_Values = (Dictionary<string, int>)value;
                    break;
                case 4:
                    loop = (bool)value;
                    break;
                case 5:
                    filterPositionTracks = (List<string>)value;
                    break;
                case 6:
                    filterRotationTracks = (List<string>)value;
                    break;
                case 7:
                    // Replaces every subscriber of the event with the given delegate.
                    OnLoaded = (Action<bool>)value;
                    break;
                case 8:
                    useBaseFileName = (bool)value;
                    break;
                case 9:
                    animHierarchicalCullerComp = (AnimationHierarchicalCullerComponent)value;
                    break;
                case 10:
                    animCullerComp = (AnimationCullerComponent)value;
                    break;
                case 11:
                    // ForcedBaseBakedName appears in the map only as a field, so token 11 is the
                    // only way to write it here.
                    ForcedBaseBakedName = (string)value;
                    break;

                /** Properties for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                case 15:
                    // Goes through the property setter, so it can trigger a reload. Token 2 writes
                    // the field with no side effects.
                    Filenames = (List<string>)value;
                    break;
                case 16:
                    FilterPositionTracks = (List<string>)value;
                    break;
                case 17:
                    FilterRotationTracks = (List<string>)value;
                    break;
                case 18:
                    GenerateUniqueID = (bool)value;
                    break;
                case 19:
                    RandomizeTimeOffset = (bool)value;
                    break;
                case 20:
                    // CurrentClip (20) and CurrentClip_private (27) are separate properties, so
                    // the token a caller picks decides which setter runs.
                    CurrentClip = (int)value;
                    break;
                case 22:
                    CurrentClipName = (string)value;
                    break;
                case 23:
                    Loop = (bool)value;
                    break;
                case 24:
                    UseBaseFileName = (bool)value;
                    break;
                case 27:
                    CurrentClip_private = (int)value;
                    break;
                case 29:
                    TimeMS = (float)value;
                    break;
                case 31:
                    Time = (float)value;
                    break;
                case 32:
                    Loop_private = (bool)value;
                    break;
                case 33:
                    TimeScale = (float)value;
                    break;

                // Reached at level 0 for token 0, negative tokens, 34 and above, and any number
                // with level bits still set. Nothing here falls back to the base for these.
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue with the same numbering. Value-type members come back boxed, so the
        /// caller must cast to the exact type, for example (float) for token 31 (Time).
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.GetFastValueAtLevel(token, level - 1);

            switch (token)
            {
                /** Fields for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                case 1:
                    return isCreated;
                case 2:
                    return filenames;
                case 3:
                    return currentClip_Values;
                case 4:
                    return loop;
                case 5:
                    return filterPositionTracks;
                case 6:
                    return filterRotationTracks;
                case 7:
                    return OnLoaded;
                case 8:
                    return useBaseFileName;
                case 9:
                    return animHierarchicalCullerComp;
                case 10:
                    return animCullerComp;
                case 11:
                    return ForcedBaseBakedName;

                // Computed read-only values. Reading them may touch the file system or native
                // code.
                case 12:
                    return BakedDataPath;
                case 13:
                    return AnimationPackageFilename;
                case 14:
                    return Filename;


                /** Properties for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                case 15:
                    return Filenames;
                case 16:
                    return FilterPositionTracks;
                case 17:
                    return FilterRotationTracks;
                case 18:
                    return GenerateUniqueID;
                case 19:
                    return RandomizeTimeOffset;
                case 20:
                    return CurrentClip;
                case 21:
                    // Token 21 is readable only; SetFastValue ignores it, and token 3 writes the
                    // field currentClip_Values instead.
                    return CurrentClip_Values;
                case 22:
                    return CurrentClipName;
                case 23:
                    return Loop;
                case 24:
                    return UseBaseFileName;
                case 25:
                    return IsDirty;
                case 26:
                    return ClipCount;
                case 27:
                    return CurrentClip_private;
                case 28:
                    return CurrentClipLength;
                case 29:
                    return TimeMS;
                case 30:
                    return TimeMSMin;
                case 31:
                    return Time;
                case 32:
                    return Loop_private;
                case 33:
                    return TimeScale;

                // Covers the same range as SetFastValue, except that the read-only tokens 12 to
                // 14, 21, 25, 26, 28 and 30 return values here.
                default:
                    throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Static and synchronized, so lazy creation of the map is serialized across threads.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static new int GetFastToken(FastTokenKey fastTokenKey, int level)
        {
            // This check and the assignment both run inside the synchronized method, so two
            // threads asking for their first token cannot both build the map. The capacity of 33
            // matches the number of entries.
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(33)
                {
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "BakedDataPath"),
                        12},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "AnimationPackageFilename"),
                        13},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "Filename"),
                        14},

                    /** Fields for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "isCreated"),
                        1},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "filenames"),
                        2},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "currentClip_Values"),
                        3},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "loop"),
                        4},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "filterPositionTracks"),
                        5},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "filterRotationTracks"),
                        6},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "OnLoaded"),
                        7},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "useBaseFileName"),
                        8},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "animHierarchicalCullerComp"),
                        9},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "animCullerComp"),
                        10},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "ForcedBaseBakedName"),
                        11},

                    /** Properties for [Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent **/
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "Filenames"),
                        15},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "FilterPositionTracks"),
                        16},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "FilterRotationTracks"),
                        17},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "GenerateUniqueID"),
                        18},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "RandomizeTimeOffset"),
                        19},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "CurrentClip"),
                        20},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "CurrentClip_Values"),
                        21},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "CurrentClipName"),
                        22},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "Loop"),
                        23},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "UseBaseFileName"),
                        24},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "IsDirty"),
                        25},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "ClipCount"),
                        26},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "CurrentClip_private"),
                        27},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "CurrentClipLength"),
                        28},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "TimeMS"),
                        29},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "TimeMSMin"),
                        30},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "Time"),
                        31},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "Loop_private"),
                        32},
                    {new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationBinderComponent", "TimeScale"),
                        33},

                };
            }

            int token;

            // Keys not found here are looked up in the base class at level + 1, which matches how
            // SetFastValue walks back down the levels.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                // The token from BaseAnimatorComponent is returned as given; no level bits are
                // added to it here.
                token = BaseAnimatorComponent.GetFastAccessToken(fastTokenKey, level + 1);
            }
            else
            {
                // The level is stored in the high bits: token 29 at level 1 becomes 29 | (1 << 24)
                // = 16777245.
                token |= (level << 24);
            }

            // At level 0 the result is the plain token, such as 29 for TimeMS. Tokens stay below
            // 16777216 so that they never overlap the level bits.
            return token;
        }
    }
}
