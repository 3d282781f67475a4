/*
 * Abstract base type for mini-game components, registered under "MiniGames/".
 */
namespace Game.Components.Gameplay.MiniGames
{
  [Ixtarex.Engine.Component("MiniGames/", true)]
  public abstract class MiniGameComponent : GameComponent
  {
  }
}
