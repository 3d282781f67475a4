/*
 * Contract for a building's production with two token queues: a work queue where tokens are
 * started at an index and can be skipped, and a pickup queue where they are claimed, optionally
 * automatically. Each queue exposes its count, capacity, max capacity, a room check and an upgrade
 * with a token-table cost. Start and skip come in both direct and Task forms, and work time left
 * and total time are queried by index.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using Game.Data;
using Game.Data.Economy;
using Ixtarex.Aspects;
using Ixtarex.Dlc;
using Ixtarex.VSS;
using JetBrains.Annotations;
using Game.Utils.TokenTables;

namespace Game.Components.Gameplay.Buildings.Productions.Generic
{
    public interface IProduction
    {
        bool CanSkipWork { get; }
        ProductionComponent.EWorkState WorkState { get; }

        IEnumerable<Token> WorkQueue { get; }
        int WorkQueueCount { get; }
        int WorkQueueCapacity { get; }
        int WorkQueueMaxCapacity { get; }
        bool HasRoomInWorkQueue { get; }

        IEnumerable<Token> PickupQueue { get; }
        int PickupQueueCount { get; }
        int PickupQueueCapacity { get; }
        int PickupQueueMaxCapacity { get; }
        bool HasRoomInPickupQueue { get; }

        void StartToken(Token token, int index);
        Task StartTokenAsync(Token token, int index);

        void SkipToken(int index);
        Task SkipTokenAsync(int index);

        void ClaimToken(int index, bool isAutoClaim = false);

        TimeSpan GetWorkTimeLeft(int index);
        TimeSpan GetWorkTotalTime(int index);

        bool CanUpgradeWorkQueue { get; }
        ITokenTable WorkQueueUpgradeCost { get; }
        void UpgradeWorkQueue();

        bool CanUpgradePickupQueue { get; }
        ITokenTable PickupQueueUpgradeCost { get; }
        void UpgradePickupQueue();
    }
}
