/*
 * Two utility blocks that each trigger a tutorial refresh and then continue through their out
 * connection. One refreshes the market component and the other refreshes the newspaper manager's
 * market ads. Neither block waits for the refresh to happen. When the market has no loaded client
 * yet, the refresh is handed to the loader's callback and the block completes right away.
 */
using Game.Components.Market;
using Game.Tutorial;
using Game.Utils.Extensions;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Util
{
    [SequenceBlock("ForceRefreshMarket", "Tutorial/Utils")]
    public class ForceRefreshMarket : UtilBlock
    {
        public override string Text => "ForceRefreshMarket";
        
        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            // GetMarketComponent can return null while the market is not loaded yet, so wait for the loader in that case
            if (MarketComponent.SafeLoader.Client == null)
            {
                // The block does not wait for this callback. Progression tracking and the result
                // below are set in this same run, whenever the market actually loads.
                MarketComponent.SafeLoader.OnClientLoad(
                       delegate (MarketComponent marketComp)
                       {
                           marketComp?.TutoForceRefreshMarket();
                       }, null);
            }
            else
            {
                MarketComponent marketComponent = GameDll.World.GetMarketComponent();
                // If the world has no market component, the refresh is skipped but the block still
                // completes.
                marketComponent?.TutoForceRefreshMarket();
            }

            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            r.Set(outConnection, BehaviorTreeFlowResult.Failure, true);
        }

    }
    
    [SequenceBlock("ForceRefreshMarketAds", "Tutorial/Utils")]
    public class ForceRefreshMarketAds : UtilBlock
    {
        public override string Text => "ForceRefreshMarketAds";

        public override void Run(Connection input, IScriptContext context, RunResult r)
        {
            base.Run(input, context, r);

            var newspaperManager = GameDll.World.GetGlobalComponent<NewspaperManager>();
            // A missing newspaper manager skips the refresh without stopping the flow.
            newspaperManager?.TutoForceRefreshMarketAds();

            Flow.ProgressionTracking__dbg(ProgressionState.Finished, Sequence, this);
            r.Set(outConnection, BehaviorTreeFlowResult.Failure, true);
        }

    }
}
