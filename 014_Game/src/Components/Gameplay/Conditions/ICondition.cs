/*
 * Contract for a condition with category, priority and truth value, switched by Enable and
 * Disable.
 */
namespace Game.Components.Gameplay.Conditions
{
    public interface ICondition
    {
        string Category { get; }
        int Priority { get; }

        bool IsTrue { get; }

        void Enable();
        void Disable();
    }
}
