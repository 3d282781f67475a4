/*
 * Game-side subclass of OnlinePlatformComponent that adds nothing beyond calling the base
 * constructor.
 */
using EngineOnline.Engine;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game {
   [Component("Game Specific/Online Platform/Browser")]
   public class GameOnlinePlatformComponent : OnlinePlatformComponent {

      public GameOnlinePlatformComponent() : base() {
      }
   }
}
