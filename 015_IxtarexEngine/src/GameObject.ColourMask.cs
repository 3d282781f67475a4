using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    public partial class GameObject
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void GameObject_ApplyColourMask_private(IntPtr self, IntPtr multiply, IntPtr offset);

        /// <summary>
        /// The renderer multiplies the colours of the object's meshes by the multiply colour (white leaves
        /// them as they are), then adds the offset, per channel 0 to 255.
        /// </summary>
        public unsafe void ApplyColourMask(Color multiply, Color32 offset)
        {
            GameObject_ApplyColourMask_private(((INativeReference)this).Self, (IntPtr)(&multiply), (IntPtr)(&offset));
        }
    }
}
