using System.Runtime.CompilerServices;

namespace Game
{
    /// <summary>
    /// The file, member and line of the call, as the compiler fills them in at the call site.
    /// </summary>
    public static class StackTracer
    {
        public static string CurrentFilePath([CallerFilePath] string file = "") => file;

        public static string CurrentMethodName([CallerMemberName] string member = "") => member;

        public static int CurrentLineNumber([CallerLineNumber] int line = 0) => line;
    }
}
