/*
 * Reports elapsed seconds from whole milliseconds, so 1999.9 ms gives 1.999.
 */
using System.Diagnostics;

namespace Ixtarex.Engine
{
    public static class StopWatchExtensions
    {
        public static double ElapsedSeconds(this Stopwatch sw)
        {
            return sw.ElapsedMilliseconds/1000.0;
        }
    }
}
