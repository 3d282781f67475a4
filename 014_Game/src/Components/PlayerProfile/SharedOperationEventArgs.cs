/*
 * Contract for shared operation event data that reports the profile key it applies to.
 */
namespace Game.Components.PlayerProfile
{
    public interface SharedOperationEventArgs
    {
        string GetProfileKey();
    }
}
