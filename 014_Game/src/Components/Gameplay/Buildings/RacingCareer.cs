/*
 * Drives the racing-available bubble on a menu building from the first Series race campaign.
 * Inventory deposits and stage changes both re-evaluate the bubble through UpdateBubble.
 * RequiresBubble walks the chapters in order and looks at the first race in each that lacks all
 * trophies. It stops at the first such race whose requirement fails. In every other case it defers
 * to the base class.
 */
using Portal.Common;
using PlayerProfile = Game.Components.PlayerProfile;
using Building = Game.Data.Building;
using System.Linq;
using Game.Utils;
using Game.Utils.TokenTables;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Token = Game.Data.Token;

namespace Game.Components.Gameplay.Buildings
{
    [Scriptable, Component(path: "Buildings/")]
    class RacingCareer : MenuComponent
    {
        public RacingCareer() : base(Building.EType.Menu)
        {
            // The deposit handler is attached only once the client inventory has loaded, through
            // SafeLoader.
            PlayerProfile.InventoryComponent.SafeLoader.OnClientLoad(
                inv => { inv.OnDeposit += OnDeposit; }
            );
            OnStageChanged += OnStageChange;
        }

        private void OnStageChange(object sender, System.EventArgs e)
        {
            UpdateBubble(EBubbleType.RacingAvailable, false);
        }

        private void OnDeposit(PlayerProfile.InventoryComponent.OperationContext context)
        {
            // Only deposits that include key tokens re-check the bubble, because the check needs a
            // key token count above zero.
            if (context.Tokens
                    .Where(t => t.Token == Token.KeyToken)
                    .Any())
            {
                UpdateBubble(EBubbleType.RacingAvailable, false);
            }
        }

        protected override bool RequiresBubble(EBubbleType type)
        {
            if (type == EBubbleType.RacingAvailable
                && Inventory.GetToken(Token.KeyToken) > 0
                && IsOperational)
            {
                bool isArrow = false;
                // Only the first Series campaign is used, and if there is none the empty list
                // skips the scan.
                var list = Game.Data.RaceCampaigns.Table.Where(rc => rc.Type == ChapterType.Series).FirstOrDefault()?.ChaptersList ?? new System.Collections.Generic.List<Data.RaceChapter>();

                foreach (var chapter in list)
                {
                    var progress = RacingrProgression.GetRaceProgression(chapter);
                    for (var raceId = 0; raceId < chapter.RaceList.Count; ++raceId)
                    {
                        // Example: races 0 and 1 have all trophies and race 2 does not, so race 2
                        // is the only race checked in this chapter.
                        if (progress.GetRaceProgress(raceId).trophies != Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg.RaceTrophy.All)
                        {
                            
                            if(chapter.RaceList[raceId].ValidateRequirement(chapter, RacingrProgression) == Game.Data.Race.EInvalidRaceReason.None)
                            {
                                return true;
                            }
                            // An unfinished race whose requirement fails ends the scan of every
                            // chapter, so later chapters are never examined.
                            isArrow = true;
                            break;
                        }
                    }

                    if (isArrow)
                    {
                        break;
                    }
                }
            }
                
            // Reached when no eligible race was found, or when the type, key tokens or operational
            // state rule this path out.
            return base.RequiresBubble(type);
        }
    }
}
