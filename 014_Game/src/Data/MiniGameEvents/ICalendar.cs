using System.Collections;
using System.Collections.Generic;
using System.Security;
using Newtonsoft.Json;
using Ixtarex.Aspects;
using Ixtarex.DeltaDNA;
using Ixtarex.Map;

using Ixtarex.Engine;
using Ixtarex.Logs;
using Ixtarex.Utilities.Tools;

using Ixtarex.Vssf.PatcherCommon;
using Game.Data.Economy;

using Game.Components.Stats;

using Game.Data.Economy.Projects;
using Game.Data.Dailies;

using Game.Data.Story;

using Game.Data.Expedition;

using Game.Components.Map;

using Game.Data.Avatar;

using Game.Components.Services;

namespace Game.Data.MiniGameEvents
{
	/// <summary>
	/// The event schedule, seen relative to now: the previous, current and next events, plus the
	/// events still to come.
	/// </summary>
	public interface ICalendar
	{
		IEvent PreviousEvent { get; }
		IEvent CurrentEvent { get; }
		IEvent NextEvent { get; }
		IEnumerable<IEvent> UpcomingEvents { get; }
	}
}
