/*
 * Secondary XP level rows add no fields. Their level bounds come from the secondary XP table,
 * falling back to 0 and int.MaxValue when it is null.
 */
using System.Linq;

namespace Game.Data.Economy
{
    // secondary xp progression
    public class SecondaryProgression : LevelProgression
    {
        public static readonly SecondaryProgression Default = new SecondaryProgression();

        public static int MinLevel => Progressions.SecondaryXpTable?.Min(pl => pl.Level) ?? 0;
        public static int MaxLevel => Progressions.SecondaryXpTable?.Max(pl => pl.Level) ?? int.MaxValue;
    }
}
