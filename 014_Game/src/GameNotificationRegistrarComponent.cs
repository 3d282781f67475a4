using System;
using EngineOnline.Engine;
using Ixtarex.Engine;
using Ixtarex.Aspects;

namespace Game {
   /// <summary>
   /// Component responsible for registering for notifications from the platform (if any) and notifying the game
   /// of received notifications.
   /// </summary>
   [Component("Device/Notification")]
   [Obsolete]
   public class GameNotificationRegistrarComponent : NotificationRegistrarComponent {
      /// <summary>
      /// Adds nothing to the base registrar; it only gives it a game-side component path.
      /// </summary>
      public GameNotificationRegistrarComponent() : base() {
      }
   }
}
