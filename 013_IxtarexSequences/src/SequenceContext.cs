using System.Linq;
using System.Threading;
namespace Ixtarex.Sequences
{
    using System.Collections.Generic;
    using System.Collections.Concurrent;

    /// <summary>
    /// Per-file state shared by every sequence loaded from the same path; it is reference-counted
    /// and removed from the registry when the count reaches zero.
    /// </summary>
    public class SequenceContext
    {
        public static ConcurrentDictionary<string, SequenceContext> SequenceContextDict = new ConcurrentDictionary<string, SequenceContext>();
        int refCount = 0;

        public static SequenceContext CreateContext(string sequenceFilePath)
        {
            SequenceContext bm;
            // The check and the add are separate steps, but GetOrAdd always returns the registered
            // context, so concurrent callers share one.
            if (SequenceContextDict.ContainsKey(sequenceFilePath))
            {
                bm = SequenceContextDict.GetOrAdd(sequenceFilePath, _ => new SequenceContext());
            }
            else
            {
                bm = new SequenceContext();
                bm = SequenceContextDict.GetOrAdd(sequenceFilePath, bm);
            }
            return bm;
        }

        public static void OnSequenceFileNameChanged(string newName, string oldName)
        {
            SequenceContext bm;
            // The context keeps its identity under the new name, so existing holders keep the same
            // globals.
            if(!string.IsNullOrEmpty(oldName) && SequenceContextDict.ContainsKey(oldName) && SequenceContextDict.TryRemove(oldName, out bm))
            {
                SequenceContextDict.TryAdd(newName, bm);
            }
        }

        public void AddRef()
        {
            Interlocked.Increment(ref this.refCount);
        }

        public void RemoveRef()
        {
            // The count is updated atomically. Cleanup runs only when the count is exactly zero, so
            // extra RemoveRef calls push it below zero and skip cleanup.
            if (Interlocked.Decrement(ref this.refCount) == 0)
            {
                this.GlobalVariables.Clear();
                // This is a linear search by value, because the context does not store its own
                // key.
                var keyOfThis = SequenceContextDict.FirstOrDefault(s => s.Value == this).Key;
                if(!string.IsNullOrEmpty(keyOfThis))
                {
                    SequenceContext bm;
                    SequenceContextDict.TryRemove(keyOfThis, out bm);
                }
            }
        }

        public SequenceContext()
        {
        }

        public Dictionary<string, object> GlobalVariables { get; private set; } = new Dictionary<string, object>();
    }
}
