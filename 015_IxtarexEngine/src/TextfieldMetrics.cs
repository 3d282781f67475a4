/*
 * Holds a text string with its measured width, height and line count.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    public struct TextfieldMetrics
    {
        /// <summary>
        /// Marshals text as a pointer to a null-terminated UTF-16 string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string text;
        public int width;
        public int height;
        public int lineCount;
    }
}
