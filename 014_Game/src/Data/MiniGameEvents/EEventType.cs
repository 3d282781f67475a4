/*
 * Enums for mini-game event kinds, speed-control categories and racing types; the first two start
 * with UNKNOWN as their default value.
 */
namespace Game.Data.MiniGameEvents
{
    public enum EEventType
    {
        UNKNOWN,
        PitStop,
        SpeedControl,
        Racing,
        DailyQuests,
        MiniGame
    }

    public enum ESpeedControlCategory
    {
        UNKNOWN,
        Street,
        Sport,
        Super
    }

    public enum ERacingType
    {
        SpeedControl,
        PermanentRacing
    }
}
