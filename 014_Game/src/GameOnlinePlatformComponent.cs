using EngineOnline.Engine;
using EngineOnline.Engine.Web;
using Ixtarex.Engine;
using Ixtarex.Engine.GLUtility;
using Ixtarex.Aspects;
using Ixtarex.Scripting;

namespace Game {
   /// <summary>
   /// Shares this component path with GameBrowserComponent.
   /// </summary>
   [Component("Game Specific/Online Platform/Browser")]
   public class GameOnlinePlatformComponent : OnlinePlatformComponent {

      public GameOnlinePlatformComponent() : base() {
      }
   }
}
