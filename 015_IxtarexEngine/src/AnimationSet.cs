using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Wrapper around a native animation set: the animation libraries (scene databases) an
    /// animator plays its clips from. Compile it once every library is added, before an
    /// AnimationDictionary or animator is made from it.
    /// </summary>
    public class AnimationSet
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AnimationSet_Create_private();

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationSet_AddAnimationLibrary_private(IntPtr animationSet, IntPtr database);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void AnimationSet_Compile_private(IntPtr animationSet);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr AnimationSet_CreateAnimator_private(IntPtr animationSet);

        public AnimationSet()
        {
            Handle = AnimationSet_Create_private();
        }

        public IntPtr Handle { get; }

        public void AddAnimationLibrary(ColladaDatabase database)
        {
            AnimationSet_AddAnimationLibrary_private(Handle, database.Handle);
        }

        public void Compile()
        {
            AnimationSet_Compile_private(Handle);
        }

        /// <summary>
        /// The scene node of a new animator over the set.
        /// </summary>
        public IntPtr CreateAnimator()
        {
            return AnimationSet_CreateAnimator_private(Handle);
        }
    }
}
