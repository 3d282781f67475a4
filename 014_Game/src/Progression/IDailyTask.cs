/*
 * Exposes a readable and writable integer counter for a daily task.
 */
namespace Game.Progression
{
    public interface IDailyTask
    {
        int Counter { get; set; }
    }
}
