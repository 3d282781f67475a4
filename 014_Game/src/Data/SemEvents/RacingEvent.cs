/*
 * Racing event whose configuration is the RacingEventData row matching EventDataId. Initialization
 * marks the type as Racing and fails when no row matches.
 */
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.Gameplay.MiniGames.Events.FaceOff;
using Game.Components.PlayerProfile;
using Game.Data.Cells;
using Game.Utils;
using Game.Utils.Extensions;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Game.Data.SemEvents
{
    public class RacingEvent : RacingEventBase
    {
        /// <summary>
        /// The table is scanned again on every access; the result is null when the table is missing
        /// or no row matches.
        /// </summary>
        public override RacingEventData EventData => RacingEventData.DataTable?.Where(ed => ed.Id == EventDataId).FirstOrDefault();
        public override string CarIdReal => EventData.CarIdReal;
        public override string TemplatePath => EventData?.TemplatePath;

        public override PlayerProgressionComponent.CarInfo EventCarInfo => GameDll.World.GetCurrentPlayerRacingProgression()?.GetCarInfo(EventData.CarIdDemo);
        public override RaceChapter Chapter => EventData?.Chapter;

        public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
        {
            if (base.Initialize(osirisEvent, priority, template))
            {
                Type = MiniGameEvents.EEventType.Racing;
                return EventData != null;
            }
            return false;
        }

        public override bool LoadSave(BaseSaveEvent saveData)
        {
            // A save of another type, or one for a different event id, is replaced by a fresh
            // RacingSaveEvent, so progress from elsewhere is not loaded into this event.
            if (!(saveData is RacingSaveEvent) || saveData.Id != Id)
            {
                var freshSave = new RacingSaveEvent();
                return base.LoadSave(freshSave);
            }
            return base.LoadSave(saveData);
        }

        public override bool IsValid => base.IsValid && EventData != null;
    }

}
