/*
 * Holds one mini-game event's definition: identity, region, type, start and end times, seed,
 * durations and linked data ids, settable only inside the class. An event is valid only with a
 * known type and valid, strictly ordered dates. The leaderboard id comes from the event id, while
 * rewards and local save do nothing.
 */
using EngineOnline.OnlinePlatform.SocialEvent;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Data.Generic;
using Game.Data.Generic.Cells;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Engine.TableLoader;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Game.Data.MiniGameEvents
{
	public class DataEvent : BaseData, GenericElement<string>, IEvent
	{

		#region GENERAL PROPERTIES

		public string Id => ID;
		public string ID { get; private set; } = string.Empty;
		public string Region { get; private set; } = string.Empty;
		public EEventType Type { get; private set; } = EEventType.UNKNOWN;
		public DateTimeCell Start { get; private set; }
		/// <summary>
		/// A missing Start cell yields ServerTime.Epoch, and EndDate does the same for End.
		/// </summary>
		public DateTime StartDate => Start?.Date ?? ServerTime.Epoch;
		public DateTimeCell End { get; private set; }
		public DateTime EndDate => End?.Date ?? ServerTime.Epoch;
		public int Seed { get; private set; }
		public float UpcomingDuration { get; private set; }
		public float ResultsDuration { get; private set; }
		public string DLCTag { get; private set; }
		public string TemplatePath { get; private set; }
		public string EventDataId { get; private set; }
		public string SponsorDataId { get; private set; }

		/// <summary>
		/// The comparison is strict, so equal start and end dates make the event invalid.
		/// </summary>
		public bool IsValid => Type != EEventType.UNKNOWN
			&& StartDate.IsValid() && EndDate.IsValid()
			&& StartDate < EndDate;

		#endregion

		#region SCORE RELATED PROPERTIES

		/// <summary>
		/// Id "abc" gives "event_abc".
		/// </summary>
		public string LeaderboardId => "event_" + Id;
		public IEnumerable<RankedRewards> RankedRewards => Enumerable.Empty<RankedRewards>();

		#endregion

		#region LOCAL SAVE

		/// <summary>
		/// The getter always returns null and the setter discards its value; LoadSave below always
		/// returns false.
		/// </summary>
		public BaseSaveEvent SaveEvent { get => null; set { } }

		public bool LoadSave(BaseSaveEvent saveData)
		{
			return false;
		}

		#endregion

		public override string ToString() => "Event : " + Id;
	}
}
