/*
 * Delegate for handlers receiving a GameError along with its sender.
 */
namespace Game.Utils
{
    public delegate void GameErrorHandler(object sender, GameError error);
}
