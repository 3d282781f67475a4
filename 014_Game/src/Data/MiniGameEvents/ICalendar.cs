/*
 * Read-only view of events that exposes the previous, current and next IEvent, plus an enumerable
 * of upcoming ones; implementers supply only getters.
 */
using System.Collections;
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;
using Ixtarex.Aspects;

using Ixtarex.Engine;
using Ixtarex.Logs;

using Game.Data.Economy;


using static Game.Data.Economy.Projects;



using Game.Components.Map;



namespace Game.Data.MiniGameEvents
{
	public interface ICalendar
	{
		IEvent PreviousEvent { get; }
		IEvent CurrentEvent { get; }
		IEvent NextEvent { get; }
		IEnumerable<IEvent> UpcomingEvents { get; }
	}
}
