
/*
 * Kinds of map for tutorials: player, friend or AI map, or a player race.
 */
namespace Game.Data.Tutorial
{
    public enum MapType
    {
        PlayerMap,
        FriendMap,
        AIMap,
        PlayerRace
    };
}
