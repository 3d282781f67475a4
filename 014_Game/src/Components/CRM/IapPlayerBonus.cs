/*
 * Holds IAP scaling helpers: a data row for bundle progression content, rounding to a multiple,
 * and scaling a token quantity by the player-level bonus from the IAPScalers table.
 */
using Game.Data;
using Game.Data.Extensions;
using Game.Data.Generic;
using Game.Utils;
using System.Linq;
using Ixtarex.Engine.TableLoader;

namespace Game.Components.CRM
{
    public class BundleProgressionContent : BaseData
    {
        public int Level { get; set; } = 0;

        public string Token { get; set; } = "";
        public int Amount { get; set; } = 0;
    }

    public static class NumericRoundExt
    {
        /// <summary>
        /// The float is truncated before rounding, so 22.9 rounds like 22 and gives 20 with a
        /// multiple of 5.
        /// </summary>
        public static int ClampToNearest(this float number, int multiple)
        {
            return ((int)number).ClampToNearest(multiple);
        }

        /// <summary>
        /// Rounds half up to a multiple, and exact multiples, including 0, come back unchanged.
        /// With 5, 23 gives 25 and 22 gives 20, while 2 would round to 0 and becomes 5 instead.
        /// </summary>
        public static int ClampToNearest(this int number, int multiple)
        {
            if (number % multiple == 0) return number;

            var retVal = (int)(number + (multiple * 0.5));
            retVal -= retVal % multiple;

            if (retVal == 0)
            {
                retVal = multiple;
            }

            return retVal;
        }

        public static int ClampToNearest(this double number, int multiple)
        {
            return ((int)number).ClampToNearest(multiple);
        }
    }

    public static class IapPlayerBonus
    {
        private static GameDataTableDict<string, GameIapScalableTokens> _iapScalables;
        /// <summary>
        /// The table is looked up once and cached; a null lookup is tried again on the next access.
        /// </summary>
        public static GameDataTableDict<string, GameIapScalableTokens> IapScalables => _iapScalables ?? (_iapScalables = GameDatabase.FindDict<string, GameIapScalableTokens>("IAPScalers"));

        public static float GetTokenSCBonusForLevel(Token token, int playerLevel) => IapScalables?.Where(s => s.Id == token.Id)?.FirstOrDefault()?.GetBonusForLevel(playerLevel) ?? 0f;

        public static int GetTokenScaled(Token token, int playerLevel, int baseQty)
        {
            if (token == null) return 0;

            var targetBonusSC = GetTokenSCBonusForLevel(token, playerLevel);

            // A zero bonus returns the base quantity unrounded, so 23 stays 23. A bonus of 0.25 on
            // 30 gives 37.5, which is truncated to 37 and rounded to 35.
            if (targetBonusSC == 0) return baseQty;

            var targetBase = (1 + targetBonusSC) * baseQty;

            // round value to nearest 5 min
            return NumericRoundExt.ClampToNearest(targetBase, 5);
        }

        public static int GetTokenScaled(string tokenId, int playerLevel, int baseQty) => GetTokenScaled(tokenId?.ToToken(), playerLevel, baseQty);

    }
}
