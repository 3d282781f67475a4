/*
 * Lets AnimationComponent's fields and properties be read and written by numeric token instead of
 * reflection. A call with level 0 addresses this class's own members, tokens 1 through 5. Any
 * other level is passed to the base class with the level lowered by one. GetAnimationFastToken
 * turns a type-and-member key into a token: it builds a lookup table on first use and puts the
 * level into the bits from 24 up. Keys it does not know are handed to Component's lookup one level
 * higher.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Ixtarex.Templates;
    using Ixtarex.Aspects;
    using Ixtarex.Util;
    using Ixtarex.Sequences;
    
    public partial class AnimationComponent : IFastAccess
    {
        void IFastAccess.SetFastValue(int token, int level, Object value)
        {
            // A nonzero level means the token belongs to a class further up the chain. Each hop
            // removes one level until the owning class sees level 0.
            if (level != 0)
            {
                base.SetFastValueAtLevel(token, level - 1, value);
                return;
            }
            switch (token)
            {
                // private bool started;
                case 1:
                    started = (bool)value;
                    break;
                // public Time Length { get; }
                case 2:
                    // Length has no setter, so a write to token 2 is accepted and the value is
                    // dropped without an error.
                    break;
                // [TemplateIgnore(true)]
                // public Time Time {get; set; }
                case 3:
                    // This goes through the Time setter, not a backing field, so any logic in the
                    // property runs.
                    Time = (Time)value;
                    break;
                // public Single TimeSpeed {get; set; }
                case 4:
                    TimeSpeed = (Single)value;
                    break;
                // [AllowNull(false)]
                // public List<AnimationTrack> Tracks {get; set; }
                case 5:
                    Tracks = (List<AnimationTrack>)value;
                    break;
                // An unknown token at level 0 throws, so a token taken from another class's table
                // fails loudly here.
                default:
                    throw new FastAccessException(token);
            }
        }
        Object IFastAccess.GetFastValue(int token, int level)
        {
            // Reads are forwarded the same way as writes: one level is removed per hop up the
            // inheritance chain.
            if (level != 0)
            {
                return base.GetFastValueAtLevel(token, level - 1);
            }
            switch (token)
            {
                // private bool started;
                case 1:
                    return started;
                // public Time Length { get; }
                case 2:
                    return Length;
                // [TemplateIgnore(true)]
                // public Time Time {get; set; }
                case 3:
                    return Time;
                // public Single TimeSpeed {get; set; }
                case 4:
                    return TimeSpeed;
                // [AllowNull(false)]
                // public List<AnimationTrack> Tracks {get; set; }
                case 5:
                    return Tracks;
                default:
                    throw new FastAccessException(token);
            }
        }
        /// <summary>
        /// Synchronized on a static method locks on the type, so two threads cannot both build the
        /// lazy table at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetAnimationFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new Dictionary<FastTokenKey, int>(5) {
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationComponent", "started")] = 1,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationComponent", "Length")] = 2,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationComponent", "Time")] = 3,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationComponent", "TimeSpeed")] = 4,
                    [new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.AnimationComponent", "Tracks")] = 5
                };
            }
            Int32 i;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out i))
            {
                // The key is not one of this class's members, so Component resolves it with the
                // level raised by one.
                i = Ixtarex.Engine.Component.GetFastTokenAtLevel(fastTokenKey, level + 1);
            }
            else
            {
                // The level goes into the high byte. For example, token 3 at level 2 gives 3 | (2
                // << 24) = 0x02000003.
                i |= (level << 24);
            }
            return i;
        }
        /// <summary>
        /// Starts null and is filled on the first token lookup; after that it is only read.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap;
    }
}
