/*
 * Describes per-token IAP scaling: each row names a token and a level table, and the bonus for a
 * player level comes from the highest row at or below that level, returned as a fraction.
 */
using Game.Data;
using Game.Data.Cells;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Utils;
using Ixtarex.Engine.TableLoader;
using System.Linq;

namespace Game.Components.CRM
{
    public class GameIapScalableTokens : BaseData, GenericElement<string>
    {
        public string Id => Token.Id;

        public TokenCell TokenID { get; set; }

        public Token Token => TokenID?.Data;

        public string LevelScaler { get; set; } = string.Empty;

        public GameDataTableDict<int, GameIapPlayerBonus> ScalerTable => GameDatabase.FindDict<int, GameIapPlayerBonus>(LevelScaler);

        /// <summary>
        /// Rows at levels 1 (10) and 10 (25) give 0.25 for level 12 and 0.1 for level 5; below the
        /// lowest level, or with no table, the result is 0.
        /// </summary>
        public float GetBonusForLevel(int playerLevel) => ScalerTable?.OrderByDescending(b => b.Level).Where(b => b.Level <= playerLevel).FirstOrDefault()?.BonusPercent / 100f ?? 0f;
    }

    public class GameIapPlayerBonus : BaseData, GenericElement<int>
    {
        public int Id => Level;
        public int Level { get; set; }

        public float BonusPercent { get; set; }
    }
}
