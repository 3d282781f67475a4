using Game.Utils;
using Game.Utils.TokenTables;
using System.Linq;
using Portal.Common;
using PlayerProfile = Game.Components.PlayerProfile;
using Building = Game.Data.Building;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Token = Game.Data.Token;

#if PORTAL

using BaseMessageSink_Portal = Portal.Messaging.MessageSink;
using BaseRequestSender_Portal = Portal.Messaging.RequestSender;
using Portal.Rpc.Error;

#elif SERVER

using BaseMessageSink_Server = MessageSink;
using BaseRequestSender_Server = RequestSender;

#endif

namespace Game.Components.Gameplay.Buildings
{
    [Scriptable, Component(path: "Buildings/")]
    class RacingTrials : MenuComponent
    {
        public RacingTrials() : base(Building.EType.Menu)
        {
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
                var trials = Game.Data.RaceCampaigns.Table
                    .Where(rc => rc.Type == ChapterType.Trials && rc.ChaptersList.Count > 0)
                    .Select(c=>c.ChaptersList[0])
                    .ToList();

                foreach (var chapter in trials)
                {
                    var progress = RacingrProgression.GetRaceProgression(chapter);
                    for (var raceId = 0; raceId < (chapter.RaceList?.Count ?? 0); ++raceId)
                    {
                        if (progress.GetRaceProgress(raceId).trophies != Components.Gameplay.MiniGames.racing.RacingProgression.RaceProg.RaceTrophy.All)
                        {
                            if (chapter.RaceList[raceId].ValidateRequirement(chapter, RacingrProgression) == Game.Data.Race.EInvalidRaceReason.None)
                            {
                                return true;
                            }
                            break;
                        }
                    }
                }
            }

            return base.RequiresBubble(type);
        }
    }
}
