/*
 * Serializable snapshot of an event: the copying constructor reads every value from another
 * IEvent, while the parameterless one leaves all values at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.OnlinePlatform.SocialEvent;

namespace Game.Data.MiniGameEvents
{
  /// <summary>
  /// Serializable representation of an IEvent
  /// </summary>
  [Serializable]
  public class SavedEvent : IEvent
  {
    public SavedEvent() { }
    public SavedEvent(IEvent e)
    {
      Id = e.Id;
      StartDate = e.StartDate;
      EndDate = e.EndDate;
      Type = e.Type;
      Seed = e.Seed;
      UpcomingDuration = e.UpcomingDuration;
      ResultsDuration = e.ResultsDuration;
      DLCTag = e.DLCTag;
      TemplatePath = e.TemplatePath;
      LeaderboardId = e.RankLeaderboardId;
      // Copies the rewards into a new list, so later changes to the source collection do not show
      // here, though the reward objects themselves are shared.
      Rewards = new List<RankedRewards>(e.RankedRewards);
    }

    public string Id { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public EEventType Type { get; set; }
    public int Seed { get; set; }
    public int UpcomingDuration { get; set; }
    public int ResultsDuration { get; set; }
    public string DLCTag { get; set; }
    public string TemplatePath { get; set; }
    /// <summary>
    /// A saved event always reports itself valid, whatever its dates.
    /// </summary>
    public bool IsValid => true;
    public string LeaderboardId { get; set; }
    public List<RankedRewards> Rewards { get; set; }
    /// <summary>
    /// Falls back to an empty sequence when Rewards is null, as after the parameterless
    /// constructor.
    /// </summary>
    public IEnumerable<RankedRewards> RankedRewards => Rewards ?? Enumerable.Empty<RankedRewards>();
    void IEvent.DEBUG_SetDates(DateTime start, DateTime end)
    {
      StartDate = start;
      EndDate = end;
    }
  }
}
