using Game.Data;

namespace Game.Utils.TokenTables
{
    /// <summary>
    /// Defines the entry of a tokentable (i.e. part of a casino probability table)
    /// </summary>
    public interface ITokenTableEntry
    {
        /// <summary>
        /// The token given by this entry, together with how many of it.
        /// </summary>
        Token Token { get; }
        int Amount { get; }
    }
}
