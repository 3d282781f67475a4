/*
 * Property attribute that passes fixed manual-dirty arguments to SyncReliableAttribute and stores
 * a batching flag and an integer category.
 */
using Ixtarex.Engine;

namespace Game.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SyncManualAttribute : SyncReliableAttribute
    {
        public bool IsBatched { get; }
        public int Category { get; }
        public SyncManualAttribute(bool isBatched = true, string category = null) : base(false, -1, DirtyAttributeMode.Manual)
        {
            IsBatched = isBatched;
            // A null, empty or whitespace category becomes 0, and any other name becomes its
            // string hash.
            Category = string.IsNullOrWhiteSpace(category) ? 0 : category.GetHashCode();
        }
    }
}
