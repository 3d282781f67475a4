/*
 * Supplies calendar events read from game data: the EventsCalendar table is loaded lazily, invalid
 * entries are dropped, and the rest are split into international events, those with an empty
 * region, and events whose region equals Region.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Aspects;
using Game.Serialization;
using Ixtarex.Util;
using Game.Utils;

namespace Game.Data.MiniGameEvents
{
  /// <summary>
  /// IEvent created from game data (.xlsx / .bytes)
  /// </summary>
  class DataCalendar : BaseCalendar
  {
    GameDataTableDict<string, DataEvent> _table;
    public GameDataTableDict<string, DataEvent> Table =>
      _table ?? (_table = GameDatabase.FindDict<string, DataEvent>("EventsCalendar"));

    public string Region { get; set; } = string.Empty;
    public IEnumerable<DataEvent> ValidEvents => Table?.Where(e => e.IsValid) ?? Enumerable.Empty<DataEvent>();
    public IEnumerable<DataEvent> InternationalEvents => ValidEvents.Where(e => e.Region == string.Empty);
    public IEnumerable<DataEvent> RegionalEvents => string.IsNullOrWhiteSpace(Region)
        ? Enumerable.Empty<DataEvent>()
        : ValidEvents.Where(e => e.Region == Region);
    /// <summary>
    /// Regional events come first, followed by international ones; with a blank Region only
    /// international events remain.
    /// </summary>
    public override IEnumerable<IEvent> AllEvents => RegionalEvents.Concat(InternationalEvents);
  }
}
