/*
 * Contract for a scheduled mini-game event. It exposes an id, start and end dates, a type, a seed,
 * upcoming and results durations, a DLC tag, template, event and sponsor data ids, a validity
 * flag, a rank leaderboard id and ranked rewards. Saving goes through a settable save object,
 * GetSave, and LoadSave, which takes save data back and returns a bool.
 */
using Game.Components.Gameplay.MiniGames.Events;
using System;
using System.Collections.Generic;
using Game.Data.SemEvents;

namespace Game.Data.MiniGameEvents
{
    public interface IEvent
    {
        string Id { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        EEventType Type { get; }
        int Seed { get; }

        float UpcomingDuration { get; }
        float ResultsDuration { get; }

        string DLCTag { get; }
        string TemplatePath { get; }
        string EventDataId { get; }

        string SponsorDataId { get; }
        bool IsValid { get; }
        string RankLeaderboardId { get; }
        List<LeaderboardReward> RankedRewards { get; }
        BaseSaveEvent SaveEvent { get; set; }
        BaseSaveEvent GetSave();
        bool LoadSave(BaseSaveEvent saveData);
    }
}
