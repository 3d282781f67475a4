/*
 * Exposes the event manager's upcoming events from an event building's menu component and, for the
 * player's own town, refreshes the nearest conditions context once the event manager has loaded on
 * the client. Fast access is layered: a level-0 token is answered here, and higher levels go to
 * the base class with the level reduced by one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Game.Data.MiniGameEvents;
using Ixtarex.Logs;
using Game.Utils.Extensions;

namespace Game.Components.Gameplay.Buildings.Events
{
    [Component("Buildings/Events/", false)]
	public class EventCalendarComponent : MenuComponent, IFastAccess
	{
		public IEnumerable<IEvent> UpcomingEvents => base.World.GetEventMgr().UpcomingEvents;
		
        public EventCalendarComponent() : base(Game.Data.Building.EType.Event)
		{ }

        public override void OnPostStart()
        {
            base.OnPostStart();
            if (!VisitedPlayer)
            {
				// The refresh is deferred until the event manager is available on the client.
				EventManagerComponent.SafeLoader.OnClientLoad(this, (evMgr) =>
				{
					var context = base.GameObject.FindComponentI<Conditions.Contexts.IContext>(GameExt.FindDirection.Leaf);
					if (context == null)
                        return;
					context.RefreshAll();
				});
            }
			GameObject go = base.GameObject.GetChildByName("underconstruction", false);
			// The under-construction child, if present, is kept out of saving.
			go?.SetCanSave(false);
		}
		
		void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level > 0)
            {
                base.SetFastValue(token, level - 1, value);
                return;
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level > 0)
                return base.GetFastValue(token, level - 1);

            // Token 1 is the only member this class resolves itself.
            switch (token)
            {
                case 1:
                    return UpcomingEvents;
                default:
                    throw new FastAccessException(token);
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        protected static int GetFastAccessToken(FastTokenKey fastTokenKey, int level)
        {
            // Synchronized, so concurrent first calls build the map once.
            if (__FastAccessMap == null)
                __FastAccessMap = new Dictionary<FastTokenKey, int>(1)
				{
                    {
                        new FastTokenKey("[Game.dll]Game.Components.Gameplay.Buildings.Events.EventCalendarComponent",
                            "UpcomingEvents"), 1
                    }
                };

            int result;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out result))
                result = MenuComponent.GetFastTokenByLevel(fastTokenKey, level + 1);
            else
                result |= level << 24;

            return result;
        }

        private static Dictionary<FastTokenKey, int> __FastAccessMap;

    }
}
