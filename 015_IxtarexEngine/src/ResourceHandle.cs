using System.Collections.Concurrent;
using System.Threading;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Counts one live native resource (texture, material, render target...) under its kind, from
    /// Create until Release.
    /// </summary>
    public sealed class ResourceHandle
    {
        static readonly ConcurrentDictionary<string, int> liveCounts = new ConcurrentDictionary<string, int>();

        readonly string kind;
        int released;

        ResourceHandle(string kind)
        {
            this.kind = kind;
        }

        public static ResourceHandle Create(string kind)
        {
            liveCounts.AddOrUpdate(kind, 1, (k, n) => n + 1);
            return new ResourceHandle(kind);
        }

        /// <summary>
        /// Only the first call counts the resource out.
        /// </summary>
        public void Release()
        {
            if (Interlocked.Exchange(ref released, 1) == 0)
                liveCounts.AddOrUpdate(kind, 0, (k, n) => n - 1);
        }
    }
}
