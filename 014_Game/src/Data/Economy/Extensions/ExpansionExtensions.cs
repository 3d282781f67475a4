/*
 * Resolves an expansion key string to its table row wrapper through Expansions.Table, or to the
 * record itself, which is null when the lookup returns null.
 */
using GameData = Game.Utils.GameData<Game.Data.Economy.Expansion>;

namespace Game.Data.Economy.Extensions
{
    /// <summary>
    /// Some extensions to make the access easier.
    /// </summary>
    public static class ExpansionExtensions
    {
        public static GameData ToExpansionData(this string self)
        {
            return Expansions.Table.GetByKey(self);
        }

        public static Expansion ToExpansion(this string self)
        {
            return self.ToExpansionData()?.Data;
        }
    }
}
