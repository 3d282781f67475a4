/*
 * Chooses which template to spawn for a racing event and swaps it in only when the choice changes.
 * The CarExhaustTraffic slot uses the traffic model of the event's car, and every other slot uses
 * the sponsor's template for that id, falling back to the default sponsor.
 */
using Game.Data.Cars.Extensions;
using Game.Data.SemEvents;
using Ixtarex.Engine;
using Ixtarex.Util;
using System.ComponentModel;
using System.Threading.Tasks;

namespace UserInterface.Components.Menus
{
    public class SponsorTemplate : SpecialEventSpawn
    {
        [Browsable(true)]
        public SponsorData.SponsorTemplateId sponsorTemplateId { get; set; } = SponsorData.SponsorTemplateId.None;

        protected override async Task SpawnTemplateInternal(RacingEventBase evt)
        {
            // Nothing happens when there is no object to swap or it has no parent.
            if (ObjToSwap?.Parent != null)
            {
                string newTemplate;
                if (sponsorTemplateId == SponsorData.SponsorTemplateId.CarExhaustTraffic)//We use the correct chase tuned car
                {
                    newTemplate = evt?.CarIdReal?.ToCar()?.TrafficModelPath;
                }
                else
                {
                    SponsorData sponsor = evt?.Sponsor ?? SponsorData.Default;
                    newTemplate = sponsor?.GetTemplatePath(sponsorTemplateId);
                }

                // A null path always triggers ChangeTemplate, even when the previous path was also
                // null.
                if ((newTemplate != currentTemplateSpawn) || (newTemplate == null))
                {
                    currentTemplateSpawn = newTemplate;
                    await ChangeTemplate();
                }
            }
        }
    }
}
