/*
 * Contract to convert an amount of a token using a random source, reporting no conversion,
 * conversion or removal, with an output table.
 */
using Game.Data;
using Game.Utils.TokenTables;

namespace Game.Components.PlayerProfile
{
    public interface ITokenConverter
    {
        ETokenConversionResult ConvertToken(Token token, int amount, System.Random rng, out ITokenTable outTable);
    }
    
    public enum ETokenConversionResult
    {
        NoConversions,
        Converted,
        Remove
    }
}
