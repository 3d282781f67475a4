/*
 * Reports where one upgrade of a car stands against the tier configured on the block. The car is
 * found by CarId in the player's progression, and the block stays pending while that data is
 * missing. The car's tier is compared with Tier. Being above or below Tier decides the output
 * directly. An exact match asks the car for the cost state of its next tier for the chosen
 * upgrade, and that state is mapped to one of four outputs.
 */
using System.Collections.Generic;
using System.Linq;

using Game.Components.PlayerProfile;
using Game.Utils.Extensions;

using Ixtarex.Sequences;
using Ixtarex.Util;

namespace Game.Sequence.Tutorial
{
  [SequenceBlock("CarUpgradeStatus", "Tutorial/Car")]
  public class CarUpgradeStatusBlock : TutorialBlock
  {
    private Connection inPin;
    private Connection locked;
    private Connection fulfillable;
    private Connection fulfilled;
    private Connection insuficient;

    [BlockProperty]
    public string CarId { get; set; }

    [BlockProperty]
    public int Tier { get; set; } = 1;

    /// <summary>
    /// Paired variables in one dictionary for choices GUI
    /// </summary>
    Dictionary<string, object> car_upgrades_choices { get; set; } = new Dictionary<string, object>
    {
      { "Acceleration", "Acceleration" },
      { "TopSpeed", "TopSpeed" },
      { "Grip", "Grip" },
      { "Brake", "Brake" }
    };

    /// <summary>
    /// The editor's choice list comes from car_upgrades_choices by name. The value should be one of
    /// that dictionary's keys, because Run finds the upgrade by its position among the dictionary's
    /// entries.
    /// </summary>
    [BlockProperty]
    [Ixtarex.Util.Choice("car_upgrades_choices")]
    public string Upgrade { get; set; } = "Acceleration";

    public CarUpgradeStatusBlock()
    {
      inPin = this.AddInput("in");

      locked = this.AddOutput("locked");
      fulfillable = this.AddOutput("fulfillable");
      fulfilled = this.AddOutput("fulfilled");
      insuficient = this.AddOutput("insuficient");
    }

    public override void Run(Connection input, IScriptContext context, RunResult r)
    {
      base.Run(input, context, r);

      PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();
      if (playerProgression == null)
      {
        r.setPending();
        return;
      }

      PlayerProgressionComponent.ICarInfo cInfo = playerProgression.CarInfos.Where(cp => cp.Data.Id == CarId).FirstOrDefault();
      if (cInfo == null)
      {
        r.setPending();
        return;
      }

      // Example: with Tier 2, a car at tier 3 goes to fulfilled and a car at tier 1 goes to
      // locked. Only a car at exactly tier 2 reaches the per-upgrade cost check below.
      if (cInfo.Tier > Tier)
      {
        r.Set(fulfilled, BehaviorTreeFlowResult.Success, true);
      }
      else if (cInfo.Tier < Tier)
      {
        r.Set(locked, BehaviorTreeFlowResult.Success, true);
      }
      else
      {
        // The search pair uses Upgrade as both key and value. It can match only because every
        // entry in car_upgrades_choices maps a name to itself. The resulting position is what
        // GetNextTierCostState receives as the upgrade index.
        var upgradeIndex = MoreLinq.IndexOf(car_upgrades_choices, new KeyValuePair<string, object>(Upgrade, Upgrade));
        // A cost state outside these four cases leaves no output set.
        switch (cInfo.GetNextTierCostState(upgradeIndex))
        {
          case PlayerProgressionComponent.ECarInfoTierCostState.Locked:
            r.Set(locked, BehaviorTreeFlowResult.Success, true);
            return;
          case PlayerProgressionComponent.ECarInfoTierCostState.Fulfillable:
            r.Set(fulfillable, BehaviorTreeFlowResult.Success, true);
            return;
          case PlayerProgressionComponent.ECarInfoTierCostState.Fulfilled:
            r.Set(fulfilled, BehaviorTreeFlowResult.Success, true);
            return;
          case PlayerProgressionComponent.ECarInfoTierCostState.Insufficient:
            r.Set(insuficient, BehaviorTreeFlowResult.Success, true);
            return;
        }
      }
    }
  }
}
