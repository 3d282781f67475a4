using EngineOnline.Engine;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game
{
   /// <summary>
   /// Specialization of the online browser.
   /// </summary>
   [Component("Game Specific/Online Platform/Browser")]
   public class GameBrowserComponent : BrowserComponent {
      /// <summary>
      /// Behaviour is that of BrowserComponent; this only registers it under a game-specific path.
      /// </summary>
      public GameBrowserComponent() : base() {
      }
   }
}
