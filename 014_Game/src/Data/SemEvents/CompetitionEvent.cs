using System;
using Game.Utils;
using Ixtarex.Util;
using Newtonsoft.Json.Linq;
using EngineOnline.Engine;
using EngineOnline.OnlinePlatform;

namespace Game.Data.SemEvents
{
    /// <summary>
    /// CompetitionEvent class: Gathers all the performance competition event template fields
    /// </summary>
    [Serializable]
    public class CompetitionEvent : TimeLimitedEvent
    {
        /// <summary>
        /// Valid whenever the player can participate. No template fields are read beyond the base
        /// ones.
        /// </summary>
        public bool IsValid => CanParticipate;

        public override bool Initialize(SocialEvent osirisEvent, int priority, JObject template)
        {
            var isValid = base.Initialize(osirisEvent, priority, template);

            return isValid;
        }
    }
}
