/*
 * Contract for a timed boost event: its data, boost value, start and end dates, and an activity
 * check against a given world.
 */
using System;
using Game.Components.PlayerProfile;
using Game.Data.Events;
using Game.Data.MiniGameEvents;
using Ixtarex.Engine;
using Ixtarex.VSS;
using JetBrains.Annotations;
using Game.Data.Cars;

namespace Game.Data.SemEvents
{
    public interface IBoostSemEvent
    {
        BoostEvent Data { get; }
        float Boost { get; }
        DateTime StartDate { get; }
        DateTime EndDate { get; }
        bool IsActive(World w);
    }
}
