/*
 * Extension methods let any IRoutedEventNode add, remove and raise handlers for a routed event.
 * Adding and removing go through the node's handler store, while raising is handed to the routed
 * event itself. RoutedEventNodeHandlers keeps a LinkedHashSet of delegates for each event key, and
 * every access locks its dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Util
{
	public static class RoutedEvents
	{
		public static void AddHandler<T>(this IRoutedEventNode node, RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T: RoutedEventArgs
		{
			node.GetRoutedEventNodeHandlers(createIfMissing: true).AddHandler(routedEvent, handler);
		}

		public static void RemoveHandler<T>(this IRoutedEventNode node, RoutedEvent<T> routedEvent, RoutedEventHandler<T> handler) where T: RoutedEventArgs
		{
			// With createIfMissing false, a node that has no store returns null, and the call then
			// does nothing.
			var nodeHandlers = node.GetRoutedEventNodeHandlers(createIfMissing: false);
			if (nodeHandlers != null)
				nodeHandlers.RemoveHandler(routedEvent, handler);
		}

		public static void RaiseEvent<T>(this IRoutedEventNode node, RoutedEvent<T> routedEvent, T args) where T: RoutedEventArgs
		{
			routedEvent.Raise(node, args);
		}
	}

	public partial interface IRoutedEventNodeHandlers
	{
	}

	public class RoutedEventNodeHandlers: IRoutedEventNodeHandlers
	{
		private Dictionary<object, Ixtarex.Collections.LinkedHashSet<System.Delegate>> routedEvents = new Dictionary<object, Collections.LinkedHashSet<System.Delegate>>();

		public IEnumerable<System.Delegate> GetHandlers(object routedEvent)
		{
			lock (routedEvents)
			{
				// A copy is returned so callers can walk the handlers after the lock is released,
				// even while others add or remove them.
				if (!routedEvents.TryGetValue(routedEvent, out Ixtarex.Collections.LinkedHashSet<System.Delegate> handlers))
					return Enumerable.Empty<System.Delegate>();
				else
					return handlers.ToList();
			}
		}

		public void AddHandler(object routedEvent, System.Delegate handler)
		{
			lock (routedEvents)
			{
				if (!routedEvents.TryGetValue(routedEvent, out Ixtarex.Collections.LinkedHashSet<System.Delegate> handlers))
				{
					handlers = new Ixtarex.Collections.LinkedHashSet<System.Delegate>();
					routedEvents[routedEvent] = handlers;
				}
				handlers.Add(handler);
			}
		}

		public void RemoveHandler(object routedEvent, System.Delegate handler)
		{
			lock (routedEvents)
			{
				if (routedEvents.TryGetValue(routedEvent, out Ixtarex.Collections.LinkedHashSet<System.Delegate> handlers))
				{
					handlers.Remove(handler);
					// Empty sets are dropped, so the dictionary holds only events that have
					// handlers.
					if (handlers.Count == 0)
						routedEvents.Remove(routedEvent);
				}
			}
		}
	}
}
