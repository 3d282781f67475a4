using EngineOnline.Engine;
using EngineOnline.Engine.Web;
using Ixtarex.Engine;
using Ixtarex.Aspects;
using Ixtarex.Engine.GLUtility;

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
