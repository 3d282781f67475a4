/*
 * Wraps a native embedded animator so that clip selection, time, looping, interpolation and
 * blending can be driven from managed code. Nearly every property and method forwards to a
 * nativeengine export through the object's native Self pointer, so that state lives on the native
 * side and each read crosses into native code. Lifecycle hooks add the managed behaviour: OnCreate
 * pushes a zero-length update, OnStart can pick a random start time, activation attaches an
 * unsaved hierarchical culler to the GameObject, and deactivation or destruction removes and
 * disposes it. Cinematic playback zeroes the time scale, sets time from the seconds passed to
 * Play, and keeps a plain animation culler only between Play and EndPlay. The IFastAccess pair and
 * the static token map give numbered get/set access to sixteen members, and tokens for other
 * levels are passed to the base class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ixtarex.Aspects;
using Ixtarex.Logs;
using Ixtarex.Sequences;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
    [Scriptable]
    [Component( "Animation/Embedded Animator", false )]
    [KeepInHeadlessMode( false )]
    public class EmbeddedAnimatorComponent : BaseAnimatorComponent, IColladaNodeComponent, IAnimator, ICinematicPlayable, IFastAccess
    {
        /// <summary>
        /// Culler added lazily by the first cinematic Play call that finds it null and allowed by
        /// the culler flags. EndPlay removes it from the GameObject and clears this field; token 1
        /// can also set it directly.
        /// </summary>
        public AnimationCullerComponent                 animCullerComp;
        /// <summary>
        /// Hierarchical culler that this component adds while active. OnDeactivate and OnDestroy
        /// remove it from the GameObject, dispose it and reset the field to null, so a later
        /// OnActivate creates a fresh one.
        /// </summary>
        private AnimationHierarchicalCullerComponent    animHierarchicalCullerComp = null;
        /// <summary>
        /// Shared by every instance and seeded with 1, so the random start offsets follow the same
        /// sequence in each run, handed out in the order OnStart calls reach it.
        /// </summary>
        private static Random                           random = new Random(1);

        // Constructors

        public bool RandomizeTimeOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Binds to the given native animator node at construction, using the GameObject's native
        /// pointer as the owner.
        /// </summary>
        public EmbeddedAnimatorComponent(IntPtr animatorNode)
        {
            ( (IColladaNodeComponent)this ).BindToNode(animatorNode);
        }

        // IColladaNodeComponent Implementation

        void IColladaNodeComponent.BindToNode(IntPtr animatorNode)
        {
            // Passes both the owning GameObject's native pointer and the animator node to the
            // native bind call.
            BindTo_private(((INativeReference)this.GameObject).Self, animatorNode);
        }

        // End IColladaNodeComponent Implementation


        [AnimationClip]
        [Choice( "CurrentClip_Values" )]
        public int CurrentClip
        {
            get
            {
                return CurrentClip_private;
            }
            set
            {
                CurrentClip_private = value;
            }
        }

        [TemplateIgnore( true )]
        [System.ComponentModel.Browsable( false )]
        public Dictionary<string, int> CurrentClip_Values
        {
            get
            {
                var Dict = new Dictionary<string, int>();
                for (int i = 0; i < ClipCount; i++)
                {
                    var name = GetClipName(i);

                    Dict.Add( name, i );
                }
                return Dict;
            }
        }

        [TemplateIgnore( true )]
        public string CurrentClipName
        {
            get
            {
                return GetClipName(CurrentClip_private);
            }
            set
            {
                // The name is resolved natively; any index outside 0..ClipCount-1, such as a
                // negative result, leaves the current clip unchanged instead of being written
                // through.
                int idx = GetClipIndex(value);
                if (0 <= idx && idx < ClipCount)
                    CurrentClip_private = idx;
            }
        }

        protected override void OnCreate()
        {
            // Base creation runs first so that the native side is set up before the zero-length
            // update below is pushed.
            base.OnCreate();

            //Update the attachments
            FakeUpdate(0f);
        }

        protected override void OnDestroy()
        {
            // The culler is removed from the GameObject before it is disposed, and the field is
            // cleared so no later call touches a disposed instance.
            if (animHierarchicalCullerComp is object)
            {
                GameObject.RemoveComponent(animHierarchicalCullerComp);
                animHierarchicalCullerComp.Dispose();
                animHierarchicalCullerComp = null;
            }

            base.OnDestroy();
        }

        public override void OnStart()
        {
            //Randomize time offset this way for now
            if (RandomizeTimeOffset)
                TimeMS = (float)random.NextDouble() * CurrentClipLength;

            // A component that starts inactive runs the full deactivation path, which removes any
            // culler and deactivates the native animator.
            if (Active == false)
                OnDeactivate();
        }

        public override void OnActivate()
        {
            // The native animator is activated before the culler check, whether or not a culler is
            // added.
            Activate_private();

            //Add culling component
            if (AnimationHierarchicalCullerComponent.AnimationHierarchicalCullerEnabled && GameObject.GetComponent<AnimationHierarchicalCullerComponent>() == null)
            {
                // A fresh culler is needed when none is held or the held one has been destroyed.
                if (animHierarchicalCullerComp is null || (animHierarchicalCullerComp is object && animHierarchicalCullerComp.Destroyed))
                {
                    animHierarchicalCullerComp = GameObject.AddComponent<AnimationHierarchicalCullerComponent>();

                    //Should not be saved, because this disappears after CPU cycles
                    animHierarchicalCullerComp.CanSave = false;
                }
                else if (animHierarchicalCullerComp is object)
                {
                    // A held culler that is still alive but no longer found on the GameObject is
                    // attached again instead of being replaced.
                    GameObject.AddComponent<AnimationHierarchicalCullerComponent>(animHierarchicalCullerComp);
                }
            }
        }

        /// <summary>
        /// Mirrors OnActivate in reverse order: the culler is detached and disposed first, then the
        /// native animator is deactivated.
        /// </summary>
        public override void OnDeactivate()
        {
            // Remove culling 
            if (animHierarchicalCullerComp is object)
            {
                GameObject.RemoveComponent(animHierarchicalCullerComp);
                animHierarchicalCullerComp.Dispose();
                animHierarchicalCullerComp = null;
            }
            Deactivate_private();
        }

        public override void OnUpdate()
        {
            // Advances native blending once per frame by the world's delta time in milliseconds.
            UpdateBlending(World.DeltaTime.Milliseconds);
        }

        /// <summary>
        /// The numeric values cross to native code as ints through the interpolation mode property,
        /// so renumbering them changes what the native side receives.
        /// </summary>
        public enum InterpolationModeType : int
        {
            Default = 0,
            Step = 1,
            Linear = 2,
            KeySnap = 3,
        }

        // ICinematicPlayable Implementation

        void ICinematicPlayable.BeginPlay()
        {
            // Sets the native time scale to zero for the cinematic; Play then sets the time
            // directly on each call.
            TimeScale = 0;
        }

        void ICinematicPlayable.Play(float absoluteTime, float relativeTime)
        {
            // The culler is added once per playback and only when enabled and not on a low-end
            // device; while the field is non-null later Play calls skip this.
            if (animCullerComp is null && AnimationCullerComponent.AnimationCullerEnabled && AnimationCullerComponent.AnimationCullerLowEndDevice == false)
                animCullerComp = GameObject.AddComponent<AnimationCullerComponent>();

            // The cinematic passes seconds while the animator takes milliseconds, so a relative
            // time of 1.5 becomes 1500.
            TimeMS = relativeTime * 1000;
        }

        void ICinematicPlayable.EndPlay()
        {
            // The culler is removed from the GameObject and the field cleared, so the next Play
            // can add a new one.
            if (animCullerComp is object)
            {
                GameObject.RemoveComponent(animCullerComp);
                animCullerComp = null;
            }
        }

        // End ICinematicPlayable Implementation

        override protected void ConstructNative()
        {
            // Creates the native animator and hands its pointer to InitSelf along with the flag
            // true.
            InitSelf(EmbeddedAnimatorComponent_Construct(), true);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        static extern IntPtr EmbeddedAnimatorComponent_Construct();

        // Extern functions

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void EmbeddedAnimatorComponent_BindTo_private(IntPtr self, IntPtr gameObject, IntPtr animatorSet);

        protected void BindTo_private(IntPtr gameObject, IntPtr animatorSet)
        {
            // Uses this component's own native pointer as the target of the bind, with the
            // GameObject and animator set as arguments.
            EmbeddedAnimatorComponent_BindTo_private(((INativeReference)this).Self, gameObject, animatorSet);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static IntPtr EmbeddedAnimatorComponent_GetClipName(IntPtr self, int idx);

        public string GetClipName(int idx)
        {
            IntPtr self = ((INativeReference)this).Self;

            var ret = EmbeddedAnimatorComponent_GetClipName(self, idx);
            // Converts the returned native pointer to a managed string through the UTF-8
            // marshaler.
            return (string)UTF8StringMarshaler.GetInstance("empty").MarshalNativeToManaged( ret );
        }


        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static int EmbeddedAnimatorComponent_GetClipIndex(IntPtr self, string name);

        public int GetClipIndex(string name)
        {
            IntPtr self = ((INativeReference)this).Self;

            // The name is marshalled through the UTF-8 marshaler; when that returns a non-zero
            // pointer, the string actually passed to native is read back from it as ANSI, and
            // otherwise the original name is passed.
            IntPtr namePtr = UTF8StringMarshaler.GetInstance("empty").MarshalManagedToNative(name);
            name = namePtr == IntPtr.Zero ? name : Marshal.PtrToStringAnsi(namePtr);

            int ret = EmbeddedAnimatorComponent_GetClipIndex(self, name);

            // Releases the buffer made above only after the native lookup has finished with the
            // name.
            UTF8StringMarshaler.GetInstance("empty").CleanUpNativeData(namePtr);

            return ret;
        }

        /// <summary>
        /// Read from native code on every access, so loops that test it call into native once per
        /// iteration.
        /// </summary>
        public int ClipCount
        {
            get
            {
                return EmbeddedAnimatorComponent_GetClipCount(((INativeReference)this).Self);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static int EmbeddedAnimatorComponent_GetClipCount(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private extern static void EmbeddedAnimatorComponent_SetCurrentClip_private(IntPtr self, int value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private extern static int EmbeddedAnimatorComponent_GetCurrentClip_private(IntPtr self);

        /// <summary>
        /// Backing store for CurrentClip, CurrentClipName and token 8; every access goes straight
        /// to the native current clip.
        /// </summary>
        protected int CurrentClip_private
        {
            get
            {
                return EmbeddedAnimatorComponent_GetCurrentClip_private(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetCurrentClip_private(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetCurrentClipLength(IntPtr self);

        /// <summary>
        /// Used as the upper bound for random start offsets and named as the maximum of the TimeMS
        /// range.
        /// </summary>
        [Scriptable]
        public float CurrentClipLength
        {
            get
            {
                return EmbeddedAnimatorComponent_GetCurrentClipLength(((INativeReference)this).Self);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetInterpolationMode(IntPtr self, InterpolationModeType value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static InterpolationModeType EmbeddedAnimatorComponent_GetInterpolationMode(IntPtr self);

        public InterpolationModeType InterpolationMode
        {
            get
            {
                return EmbeddedAnimatorComponent_GetInterpolationMode(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetInterpolationMode(((INativeReference)this).Self, value);
            }
        }

        /// <summary>
        /// U1 marshals the result as a single byte, not as the four-byte default for bool returns.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs( UnmanagedType.U1 )]
        extern static bool EmbeddedAnimatorComponent_HasAnimationTrackOfType(IntPtr self, glitch.collada.SChannel.Type type);

        public bool HasAnimationTrackOfType(glitch.collada.SChannel.Type type)
        {
            return EmbeddedAnimatorComponent_HasAnimationTrackOfType(((INativeReference)this).Self, type);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetClipStartTime(IntPtr self, int idx);

        public float GetClipStartTime(int idx)
        {
            return EmbeddedAnimatorComponent_GetClipStartTime(((INativeReference)this).Self, idx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetClipEndTime(IntPtr self, int idx);

        public float GetClipEndTime(int idx)
        {
            return EmbeddedAnimatorComponent_GetClipEndTime(((INativeReference)this).Self, idx);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetTimeMS(IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetTimeMS(IntPtr self);

        /// <summary>
        /// The attribute names TimeMSMin and CurrentClipLength as the members that bound this
        /// value; the setter itself passes any value to native unchecked.
        /// </summary>
        [RangeAttribute("TimeMSMin", "CurrentClipLength")]
        public float TimeMS
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeMS(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetTimeMS(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetTimeMSMin(IntPtr self);

        public float TimeMSMin
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeMSMin(((INativeReference)this).Self);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetTime(IntPtr self, float value);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetTime(IntPtr self);

        public float Time
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTime(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetTime(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs( UnmanagedType.U1 )]
        extern static bool EmbeddedAnimatorComponent_GetLoop(IntPtr self);

        /// <summary>
        /// The loop flag goes to native as a one-byte value because of the U1 marshalling on the
        /// parameter.
        /// </summary>
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetLoop(IntPtr self, [MarshalAs( UnmanagedType.U1 )] bool loop);

        public bool Loop
        {
            get
            {
                return EmbeddedAnimatorComponent_GetLoop(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetLoop(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetTimeScale(IntPtr self);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetTimeScale(IntPtr self, float timeScale);

        public float TimeScale
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTimeScale(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetTimeScale(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetClipLength(IntPtr self, int clip);

        public float GetClipLength(int clip)
        {
            return EmbeddedAnimatorComponent_GetClipLength(((INativeReference)this).Self, clip);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private extern static void EmbeddedAnimatorComponent_Activate_private(IntPtr self);

        protected void Activate_private()
        {
            EmbeddedAnimatorComponent_Activate_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private extern static void EmbeddedAnimatorComponent_Deactivate_private(IntPtr self);

        protected void Deactivate_private()
        {
            EmbeddedAnimatorComponent_Deactivate_private(((INativeReference)this).Self);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_FakeUpdate(IntPtr self, float deltaTime);

        /// <summary>
        /// Runs a native update step with the given delta without a frame tick; OnCreate calls it
        /// with zero.
        /// </summary>
        public void FakeUpdate(float deltaTime)
        {
            EmbeddedAnimatorComponent_FakeUpdate(((INativeReference)this).Self, deltaTime);
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_SetTransitionLength(IntPtr self, float length);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static float EmbeddedAnimatorComponent_GetTransitionLength(IntPtr self);

        public float TransitionLength
        {
            get
            {
                return EmbeddedAnimatorComponent_GetTransitionLength(((INativeReference)this).Self);
            }
            set
            {
                EmbeddedAnimatorComponent_SetTransitionLength(((INativeReference)this).Self, value);
            }
        }

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        extern static void EmbeddedAnimatorComponent_UpdateBlending(IntPtr self, float deltaTimeMs);

        /// <summary>
        /// Called from OnUpdate once per frame; it can also be called directly to advance blending
        /// by a chosen delta.
        /// </summary>
        public void UpdateBlending(float deltaTimeMs)
        {
            EmbeddedAnimatorComponent_UpdateBlending(((INativeReference)this).Self, deltaTimeMs);
        }

        #region FastAccess

        /// <summary>
        /// A non-zero level points to a base-class member, so the call is passed up with the level
        /// reduced by one; level 0 is resolved by the switch below.
        /// </summary>
        void IFastAccess.SetFastValue(Int32 token, Int32 level, Object value)
        {
            if (level != 0) { base.SetFastValueAtLevel(token, level - 1, value); return; }

            switch (token)
            {
                // Each token matches the number given to the same member in the fast access map; a
                // value of the wrong type makes the cast throw InvalidCastException.
                case 1:
                    this.animCullerComp = (AnimationCullerComponent)value;
                    break;
                case 2:
                    this.animHierarchicalCullerComp = (AnimationHierarchicalCullerComponent)value;
                    break;
                case 3:
                    this.RandomizeTimeOffset = (Boolean)value;
                    break;
                case 4:
                    this.CurrentClip = (Int32)value;
                    break;
                // Tokens 5, 7, 9 and 12 belong to read-only members, so setting them is silently
                // ignored instead of throwing.
                case 5:
                    break;
                case 6:
                    this.CurrentClipName = (String)value;
                    break;
                case 7:
                    break;
                case 8:
                    // Writes the native current clip directly, with the same effect as token 4.
                    this.CurrentClip_private = (Int32)value;
                    break;
                case 9:
                    break;
                case 10:
                    this.InterpolationMode = (EmbeddedAnimatorComponent.InterpolationModeType)value;
                    break;
                case 11:
                    this.TimeMS = (Single)value;
                    break;
                case 12:
                    break;
                case 13:
                    this.Time = (Single)value;
                    break;
                case 14:
                    this.Loop = (Boolean)value;
                    break;
                case 15:
                    this.TimeScale = (Single)value;
                    break;
                case 16:
                    this.TransitionLength = (Single)value;
                    break;
                default:
                    // Tokens outside 1..16 at this level are rejected.
                    throw new FastAccessException(token);
            }
        }

        Object IFastAccess.GetFastValue(Int32 token, Int32 level)
        {
            // The get path handles levels the same way as SetFastValue, so a token is resolved at
            // the level its lookup assigned.
            if (level != 0) { return base.GetFastValueAtLevel(token, level - 1); }

            switch (token)
            {
                case 1:
                    return this.animCullerComp;
                case 2:
                    return this.animHierarchicalCullerComp;
                case 3:
                    return this.RandomizeTimeOffset;
                case 4:
                    return this.CurrentClip;
                case 5:
                    // Returns a newly built map on each call, as the property does.
                    return this.CurrentClip_Values;
                case 6:
                    return this.CurrentClipName;
                case 7:
                    return this.ClipCount;
                case 8:
                    return this.CurrentClip_private;
                case 9:
                    return this.CurrentClipLength;
                case 10:
                    return this.InterpolationMode;
                case 11:
                    return this.TimeMS;
                case 12:
                    return this.TimeMSMin;
                case 13:
                    return this.Time;
                case 14:
                    return this.Loop;
                case 15:
                    return this.TimeScale;
                case 16:
                    return this.TransitionLength;
                default:
                    throw new FastAccessException(token);
            }
        }
        #region FastAccessMap

        /// <summary>
        /// Filled on first lookup with one entry per member, keyed by assembly-qualified type name
        /// and member name.
        /// </summary>
        static System.Collections.Generic.Dictionary<FastTokenKey, Int32> __FastAccessMap;

        /// <summary>
        /// Synchronized locks the method for all callers, so the lazy creation of the map cannot
        /// race between threads.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static Int32 GetEmbeddedAnimatorFastToken(FastTokenKey fastTokenKey, Int32 level)
        {
            if (__FastAccessMap == null)
            {
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, Int32>(16)
                {
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","animCullerComp"), 1 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","animHierarchicalCullerComp"), 2 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","RandomizeTimeOffset"), 3 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","CurrentClip"), 4 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","CurrentClip_Values"), 5 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","CurrentClipName"), 6 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","ClipCount"), 7 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","CurrentClip_private"), 8 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","CurrentClipLength"), 9 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","InterpolationMode"), 10 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","TimeMS"), 11 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","TimeMSMin"), 12 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","Time"), 13 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","Loop"), 14 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","TimeScale"), 15 },
                    { new Ixtarex.Aspects.FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.EmbeddedAnimatorComponent","TransitionLength"), 16 },
                };
            }
            // A known member gets its level packed above bit 24; for TimeMS at level 2, 11 becomes
            // 11 | (2 << 24) = 33554443.
            Int32 ret;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out ret))
            {
                // Members not declared here are looked up in the base class one level higher,
                // which matches the level decrement in SetFastValue and GetFastValue.
                ret = BaseAnimatorComponent.GetFastAccessToken(fastTokenKey, level + 1);
            }
            else ret |= (level << 24);
            return ret;
        }

        #endregion

        #endregion
    }
}
