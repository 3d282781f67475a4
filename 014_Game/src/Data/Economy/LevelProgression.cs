/*
 * Defines one row of a level table, holding the XP needed to leave that level and up to four
 * rewards, plus static helpers that walk such tables. HandleXP and HandleXPRepeat read the level
 * and XP tokens from an inventory. While XP meets the current requirement, they subtract it,
 * advance the level, deposit the new level's rewards, write both tokens back and fire the
 * callback. _GetProgression picks the row and requirement for a level, extrapolating past the last
 * row, meaning the last in enumeration order.
 */
using System.Linq;
using System.Collections.Generic;
using Import = Game.Data.Cells;
using BaseTokenTable = Game.Utils.TokenTables.BaseTokenTable;
using GameDataRow = Game.Utils.GameData<Game.Data.Economy.LevelProgression>;
using ITokenTable = Game.Utils.TokenTables.ITokenTable;

namespace Game.Data.Economy
{
    public class LevelProgression
        : Generic.BaseData,
        Ixtarex.Engine.TableLoader.GenericElement<int>
    {
        // standard data
        public int Level { get; set; } = 1;
        public int XP { get; set; } = int.MaxValue;
        /// <summary>
        /// A negative increment means no growth past the last row: extrapolated requirements stay
        /// at its XP and HandleXPRepeat stops levelling there.
        /// </summary>
        public int IncrementXP { get; set; } = -1;
        public Import.TokenCell RewardID_1 { get; set; }
        public int RewardAmount_1 { get; set; } = 1;
        public Import.TokenCell RewardID_2 { get; set; }
        public int RewardAmount_2 { get; set; } = 1;
        public Import.TokenCell RewardID_3 { get; set; }
        public int RewardAmount_3 { get; set; } = 1;
        public Import.TokenCell RewardID_4 { get; set; }
        public int RewardAmount_4 { get; set; } = 1;

        public int Id => Level;

        public ITokenTable RewardTokens
        {
            get
            {
                // Built once and cached, so later changes to the reward slots are not reflected in
                // it.
                if (_rewardTokens != null)
                {
                    return _rewardTokens;
                }

                // otherwise recreate token table from rewards
                BaseTokenTable list = new BaseTokenTable();
                // Slots whose cell resolves to no data are skipped; amounts default to 1.
                if (RewardID_1?.Data != null)
                {
                    list.Add(RewardID_1.Data, RewardAmount_1);
                }

                if (RewardID_2?.Data != null)
                {
                    list.Add(RewardID_2.Data, RewardAmount_2);
                }

                if (RewardID_3?.Data != null)
                {
                    list.Add(RewardID_3.Data, RewardAmount_3);
                }

                if (RewardID_4?.Data != null)
                {
                    list.Add(RewardID_4.Data, RewardAmount_4);
                }

                return _rewardTokens = list;
            }
        }

        // cached table of the level rewards
        BaseTokenTable _rewardTokens = null;


        //
        // Level progression utils

        public static readonly LevelProgression Infinite = new LevelProgression();

        /// <summary>
        /// Requirement for a level beyond the last row, growing linearly. Example: last row Level
        /// 10, XP 1000, IncrementXP 50 gives level 12 a requirement of 1000 + 2 * 50 = 1100; a
        /// negative increment counts as 0, giving 1000.
        /// </summary>
        static int _CalcRepeatedMaxXP(int level, LevelProgression maxProg)
            => maxProg.XP + (level - maxProg.Level) * System.Math.Max(0, maxProg.IncrementXP);

        static void _GetProgression(int level, IDictionary<int, LevelProgression> progTable, LevelProgression maxProg, out LevelProgression prog, out int maxXP)
        {
            if (progTable.TryGetValue(level, out prog))
            {
                maxXP = prog.XP;
            }
            else if (level > maxProg.Level)
            {
                prog = maxProg;
                maxXP = _CalcRepeatedMaxXP(level, maxProg);
            }
            else
            {
                // A level missing from the table at or below the last row gets an unreachable
                // requirement, which ends the levelling loops.
                prog = maxProg;
                maxXP = int.MaxValue;
            }
        }

        /// <summary>
        /// Sums the requirements of every level below the given one, the total XP spent to reach
        /// it.
        /// </summary>
        public static int GetPreviousMaxXP(int level, IEnumerable<LevelProgression> progTable)
        {
            var maxProg = progTable.LastOrDefault() ?? Infinite;
            if (level > maxProg.Level)
            {
                int sum = 0;
                // Levels above the table are extrapolated. Example: last row Level 10, XP 1000,
                // IncrementXP 50, and level 13: levels 11 and 12 add 1050 + 1100 = 2150 to the sum
                // of all rows.
                for (int l = maxProg.Level + 1; l < level; l++)
                {
                    sum += _CalcRepeatedMaxXP(l, maxProg);
                }

                return progTable.Sum(l => l.XP) + sum;
            }
            else
            {
                return progTable.Where(l => l.Level < level).Sum(l => l.XP);
            }
        }

        public static int CalcMaxXP(int level, IEnumerable<LevelProgression> progTable)
        {
            // Duplicate Level values make ToDictionary throw.
            _GetProgression(level, progTable.ToDictionary(p => p.Level, p => p), progTable.LastOrDefault(), out LevelProgression prox, out int maxXp);
            return maxXp;
        }

        /// <summary>
        /// Levels only up to the highest Level key, and every level on the way must be present,
        /// because the indexer is used at each step.
        /// </summary>
        public static void HandleXP<ProgressionType>(Token xpToken, Token levelToken, Game.Components.PlayerProfile.InventoryComponent inventory, IDictionary<int, ProgressionType> progression, bool giveRewards = true, LevelUpCallback levelUpCB = null) where ProgressionType : LevelProgression
        {
            int level = inventory.GetToken(levelToken);
            int xp = inventory.GetToken(xpToken);

            int maxXp = progression[level].XP;
            if (xp >= maxXp)
            {
                int maxLevel = progression.Values.Max(p => p.Level);
                // Already at the top, excess XP is clamped just below the requirement instead of
                // levelling.
                if (level >= maxLevel)
                {
                    // reduce xp overflow when reach the max level
                    inventory.SetSpecialToken(xpToken, maxXp - 1);
                }
                else
                {
                    // Example: level 3 with 250 XP, needing 100 at level 3 and 120 at level 4,
                    // ends at level 5 with 30 XP. Rewards come from the level reached, not the one
                    // left.
                    while (xp >= maxXp && level < maxLevel)
                    {
                        level += 1;
                        xp -= maxXp;
                        maxXp = progression[level].XP;

                        if (giveRewards)
                        {
                            ITokenTable rewards = progression[level].RewardTokens;
                            Game.Components.PlayerProfile.InventoryComponent.OperationContext context = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(rewards, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.LevelUp);
                            inventory.Deposit(context);
                        }

                        inventory.SetSpecialToken(levelToken, level);
                        // Any further pass overwrites this value, so the clamp only sticks at the
                        // top level.
                        inventory.SetSpecialToken(xpToken, System.Math.Min(xp, maxXp - 1));

                        // The callback gets the reward table even when giveRewards is false.
                        levelUpCB?.Invoke(level, progression[level].RewardTokens);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike HandleXP, levelling continues past the table, each step reusing the last row's
        /// rewards and an extrapolated requirement, unless that row's IncrementXP is negative. The
        /// seed goes to every reward deposit.
        /// </summary>
        public static void HandleXPRepeat(Token xpToken, Token levelToken, Game.Components.PlayerProfile.InventoryComponent inventory, IEnumerable<LevelProgression> progression, bool giveRewards = true, int seed = 0, LevelUpCallback levelUpCB = null)
        {
            var progTable = progression.ToDictionary(p => p.Level, p => p);
            // An empty table falls back to Infinite, whose int.MaxValue requirement is met only by
            // an XP of int.MaxValue.
            var maxProg = progression.LastOrDefault() ?? Infinite;

            int level = inventory.GetToken(levelToken);
            int xp = inventory.GetToken(xpToken);

            _GetProgression(level, progTable, maxProg, out LevelProgression prog, out int maxXp);

            while (xp >= maxXp)
            {
                // a negative increment keeps the level at the last one of the table
                if (maxProg.IncrementXP < 0)
                {
                    // With a negative increment the level stops at the last row, and overflowing
                    // XP is held just below the requirement there.
                    if (level >= maxProg.Level)
                    {
                        inventory.SetSpecialToken(xpToken, maxXp - 1);
                        break;
                    }
                    level = System.Math.Min(maxProg.Level, level + 1);
                }
                else
                {
                    // Example: last row Level 10, XP 1000, IncrementXP 50, at level 10 with 2200
                    // XP: level 11 with 1200 XP against 1050, then level 12 with 150 XP against
                    // 1100, where it stops.
                    level += 1;
                }

                xp -= maxXp;
                _GetProgression(level, progTable, maxProg, out prog, out maxXp);

                if (giveRewards)
                {
                    ITokenTable rewards = prog.RewardTokens;
                    Game.Components.PlayerProfile.InventoryComponent.OperationContext context = new Game.Components.PlayerProfile.InventoryComponent.OperationContext(rewards, Game.Components.PlayerProfile.InventoryComponent.OperationContext.EReason.LevelUp, seed: seed);
                    inventory.Deposit(context);
                }

                inventory.SetSpecialToken(levelToken, level);
                inventory.SetSpecialToken(xpToken, xp);

                levelUpCB?.Invoke(level, prog.RewardTokens);
            }
        }

        //
        // Event definition
        public delegate void LevelUpCallback(int level, ITokenTable rewards);

    }
}
