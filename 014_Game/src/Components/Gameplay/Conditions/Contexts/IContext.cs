/*
 * Contract to refresh one given condition or all of them.
 */
namespace Game.Components.Gameplay.Conditions.Contexts
{
    public interface IContext
    {
        void Refresh(ICondition cond);
        void RefreshAll();
    }
}
