/*
 * Contract for an inventory in a world returning an integer per token, looked up by id or token.
 */
using Ixtarex.Engine;

namespace Game.Components.PlayerProfile
{
    public interface IInventory
    {
        World World { get; }
        int GetToken(string tokenId);
        int GetToken(global::Game.Data.Token token);
    }
}
