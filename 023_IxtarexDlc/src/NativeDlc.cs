/*
 * Native library name, kept const so attributes such as DllImport can use it.
 */
namespace Ixtarex.Dlc
{
    internal static class NativeDlc
    {
        public const string DllName = "NativeDlc";
    }
}
