/*
 * Player XP level rows extend the shared level rules with a free-skip flag and a scaling factor,
 * and read their level bounds from the player XP table.
 */
using System.Linq;

namespace Game.Data.Economy
{
    // player xp progression
    public class PrimaryProgression : LevelProgression
    {
        public bool FreeSkip { get; set; }

        public float SCScaling { get; set; } = 0.02f;

        public static readonly PrimaryProgression Default = new PrimaryProgression();

        public static int MinLevel => Progressions.PlayerXpTable?.Min(pl => pl.Level) ?? 0;
        public static int MaxLevel => Progressions.PlayerXpTable?.Max(pl => pl.Level) ?? int.MaxValue;
    }
}
