/*
 * Keeps one component per requested type, built by the caller's factory on first request and
 * dropped when the cache starts or stops.
 */
using System;
using System.Collections.Concurrent;

using Game.Components.CRM;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Components.Map;
using Game.Components.Market;
using Game.Components.PlayerProfile;
using Game.Components.Scene;
using Game.Components.Settings;
using Ixtarex.Aspects;
using Ixtarex.Engine;

namespace Game.Components
{
   class GameComponentCache : Component , IFastAccess
   {
      /// <summary>
      /// Keyed by the type argument of GetGlobalComponent, not by the stored component's runtime
      /// type.
      /// </summary>
      private ConcurrentDictionary<Type, Component> globalComponents = new ConcurrentDictionary<Type, Component>();

      public override void OnStart()
      {
         globalComponents.Clear();

         base.OnStart();
      }
      public override void OnStop()
      {
         globalComponents.Clear();

         base.OnStop();
      }

      /// <summary>
      /// The factory receives typeof(T) and runs only when no entry exists; its result is cast to
      /// T, so an incompatible component throws on cast.
      /// </summary>
      public T GetGlobalComponent<T>(Func<Type, Component> func) where T : Component
      {
         return (T)globalComponents.GetOrAdd(typeof(T), func);
      }
   }
}
