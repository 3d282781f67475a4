/*
 * Drives a dissolve effect by copying a millisecond timer into the "Timer" property of the
 * MaterialComponent on the child object named "Materials". OnCreate looks up that child and its
 * component once, then pushes the starting value. After that, each real change to TimerMillis
 * pushes the value again, and ApplyParameters can also be called on its own. The IFastAccess
 * members read and write the same fields by numeric token and hand tokens of other levels to the
 * base class.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;

using Ixtarex.Templates;
using Ixtarex.Aspects;

namespace Game.Components.Graphics._3D
{
    [KeepInHeadlessMode(false)]
    [Component("Graphics/3D/EffectDissolveComponent")]
    public class EffectDissolveComponent : GameComponent, IFastAccess
    {
        /// <summary>
        /// Child object named "Materials"; null when no such child exists, which also leaves MAT
        /// null.
        /// </summary>
        GameObject GO;
        MaterialComponent MAT;

        protected override void OnCreate()
        {
            base.OnCreate();
            GO = GameObject.GetChildByName("Materials");
            MAT = GO?.GetComponent<MaterialComponent>();
            // Pushes the current timer value so the material matches the component from creation
            // on.
            ApplyParameters();
        }

        private float TimerMillis_internal = 0;

        public float TimerMillis
        {
            get { return TimerMillis_internal; }
            set
            {
                // Equal values skip the material write, so setting the same time again does not
                // touch the material.
                if (TimerMillis_internal != value)
                {
                    TimerMillis_internal = value;
                    ApplyParameters();
                }
            }
        }

        [Verb]
        public void ApplyParameters()
        {
            // With no material found the timer value is kept but not applied.
            if (MAT != null)
            {
                MAT.SetPropertyValue("Timer", TimerMillis);
            }
        }

        void global::Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A nonzero level means the token belongs to a base class; the level drops by one for
            // each step up the hierarchy.
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }
            switch (token)
            {
            case 1:
                // Token 1 writes the backing field directly and skips ApplyParameters, unlike
                // token 4.
                this.TimerMillis_internal = (float)value;
                break;
            case 2:
                this.GO = (global::Ixtarex.Engine.GameObject)value;
                break;
            case 3:
                this.MAT = (global::Ixtarex.Engine.MaterialComponent)value;
                break;
            case 4:
                this.TimerMillis = (float)value;
                break;
            default:
                {
                    throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }
        
        object global::Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0) return base.GetFastValueAtLevel(token, level - 1);
            switch (token)
            {
            case 1:
                return this.TimerMillis_internal;
            case 2:
                return this.GO;
            case 3:
                return this.MAT;
            case 4:
                return this.TimerMillis;
            default:
                {
                    throw new global::Ixtarex.Aspects.FastAccessException(token);
                }
            }
        }
        
        private static System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
        
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int GetEffectDissolveComponentFastToken(global::Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
        {
            // The method is synchronized, so concurrent callers cannot build the map twice.
            if (__FastAccessMap == null) __FastAccessMap = new System.Collections.Generic.Dictionary<global::Ixtarex.Aspects.FastTokenKey, int>(4)
            {
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.EffectDissolveComponent", "TimerMillis_internal")] = 1,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.EffectDissolveComponent", "GO")] = 2,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.EffectDissolveComponent", "MAT")] = 3,
                [new global::Ixtarex.Aspects.FastTokenKey("[Game.dll]Game.Components.Graphics._3D.EffectDissolveComponent", "TimerMillis")] = 4,
            };
            int token;
            // Unknown keys go to GameComponent with the level raised by one; a hit carries the
            // level in bits 24 and up, e.g. token 4 at level 2 becomes 0x02000004.
            if (!(__FastAccessMap.TryGetValue(fastTokenKey, out token))) return GameComponent.GetFastAccessToken(fastTokenKey, level + 1); token |= level << 24;
            return token;
        }
    }
}
