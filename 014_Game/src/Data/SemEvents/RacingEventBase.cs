/*
 * Declares the per-race settings of a SEM event and the abstract base of racing mini-game events,
 * whose virtual members default to null for subclasses to override; the blueprint members resolve
 * the car named by CarIdReal.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Ixtarex.Util;
using Game.Utils;
using Game.Data.SemEvents;
using Game.Data.Cells;
using Game.Data.Extensions;
using Game.Data.Events.Extensions;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;

namespace Game.Data.SemEvents
{
    public class SEMRaceData
    {
        public int Index;
        public int ScoreRequire;
        public int EntryCost;
        public EventDebugRace.EventRaceDifficulty Difficulty;
        public List<string> OpponentCarColor = new List<string>();
    }

    public abstract class RacingEventBase : MiniGameEvent
    {
        public virtual RacingEventData EventData => null;
        public virtual string CarIdReal { get; protected set; }
        /// <summary>
        /// Null when the car id, the car or its blueprint token is missing.
        /// </summary>
        public virtual Token BPDustToken => CarIdReal?.ToCar()?.BlueprintToken?.ShopCostToken;
        /// <summary>
        /// Any missing step in that same chain gives -1 rather than a cost.
        /// </summary>
        public int BPCost => CarIdReal?.ToCar()?.BlueprintToken?.ShopCostAmount ?? -1;

        public virtual PlayerProgressionComponent.CarInfo EventCarInfo => null;
        public virtual RaceChapter Chapter => null;
    }

}
