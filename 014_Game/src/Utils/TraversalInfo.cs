/*
 * Per-node visited mark for traversals: check, set and clear it.
 */
namespace Game.Utils
{
    public interface TraversalInfo
    {
        bool IsVisited();
        void MarkVisited();
        void ResetVisited();
    }
}
