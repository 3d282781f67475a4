using System;
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Debug shapes the renderer draws over the scene. Shapes added during a frame's update are
    /// drawn once SwapAndClear hands them to the next rendered frame.
    /// </summary>
    public static class DrawDebug
    {
        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawAABB(IntPtr minEdge, IntPtr maxEdge, Color32 color);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawCircle(IntPtr center, float radius, Color32 color, int duration);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_DrawPoint(IntPtr position, Color32 color, int duration);

        [DllImport("nativeengine", CallingConvention = CallingConvention.Cdecl)]
        private static extern void DrawDebug_SwapAndClear();

        /// <summary>
        /// The edges of the axis-aligned box between the two corners.
        /// </summary>
        public static unsafe void DrawAABB(Vector3 minEdge, Vector3 maxEdge, Color32 color)
        {
            DrawDebug_DrawAABB((IntPtr)(&minEdge), (IntPtr)(&maxEdge), color);
        }

        /// <summary>
        /// The circle of the radius around the center, kept for duration frames.
        /// </summary>
        public static unsafe void DrawCircle(Vector3 center, float radius, Color color, int duration)
        {
            DrawDebug_DrawCircle((IntPtr)(&center), radius, (Color32)color, duration);
        }

        public static unsafe void DrawPoint(Vector3 position, Color color, int duration)
        {
            DrawDebug_DrawPoint((IntPtr)(&position), (Color32)color, duration);
        }

        /// <summary>
        /// Hands the shapes added so far to the renderer and starts an empty list for the next
        /// frame.
        /// </summary>
        public static void SwapAndClear()
        {
            DrawDebug_SwapAndClear();
        }
    }
}
