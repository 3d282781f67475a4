/*
 * Marshals one string to native code as a wide-character string pointer.
 */
using System.Runtime.InteropServices;

namespace Ixtarex.Engine
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TextConversionData
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string text;
    }
}
