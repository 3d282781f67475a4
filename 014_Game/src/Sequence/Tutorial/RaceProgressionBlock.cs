/*
 * Routes tutorial flow on how far the player has progressed in one race. It resolves the racing
 * progression, then the chapter with ChapterId in the RaceChapters table, then the race with
 * RaceId in that chapter's list. The block stays pending if any of the three is missing. A race
 * whose requirement check passes is treated as open and routed by its best medal, or to unlocked
 * if it has none. Any other validation failure routes to locked.
 */
using System.Linq;

using Game.Components.Gameplay.MiniGames.racing;
using Game.Data;
using Game.Utils.Extensions;

using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial
{
  [SequenceBlock("RaceProgression", "Tutorial")]
  public class RaceProgressionBlock : TutorialBlock
  {
    private Connection inPin;
    private Connection locked;
    private Connection unlocked;
    private Connection hasBronze;
    private Connection hasSilver;
    private Connection hasGold;

    [BlockProperty]
    public string ChapterId { get; set; }

    [BlockProperty]
    public string RaceId { get; set; }

    public RaceProgressionBlock()
    {
      inPin = this.AddInput("in");

      locked = this.AddOutput("locked");
      unlocked = this.AddOutput("unlocked");
      hasBronze = this.AddOutput("hasBronze");
      hasSilver = this.AddOutput("hasSilver");
      hasGold = this.AddOutput("hasGold");
    }

    public override void Run(Connection input, IScriptContext context, RunResult r)
    {
      base.Run(input, context, r);

      RacingProgression racingProg = GameDll.World.GetRacingProgression();
      if (racingProg == null)
      {
        r.setPending();
        return;
      }
        
      // The null-conditional turns an unknown ChapterId into a null chapter, which the check below
      // handles instead of throwing.
      RaceChapter raceChapter = RaceChapters.Table.GetByKey(ChapterId)?.Data;
      if (raceChapter == null)
      {
        r.setPending();
        return;
      }

      Race race = raceChapter.RaceList.Where(currentRace => currentRace.Id == RaceId).FirstOrDefault();
      if (race == null)
      {
        r.setPending();
        return;
      }

      Race.EInvalidRaceReason validityCheck = race.ValidateRequirement(raceChapter, racingProg);
      // Failing validation only because of a missing token still counts as reachable. Such a race
      // goes through the medal checks instead of the locked output.
      if (validityCheck == Race.EInvalidRaceReason.None
        || validityCheck == Race.EInvalidRaceReason.MissingToken)
      {
        // Either the chapter's progression or this race's entry can be null, for example for a
        // race with no recorded progress. Both cases fall through to unlocked.
        RacingProgression.RaceProg raceProgress = racingProg.GetRaceProgression(raceChapter)?.GetRaceProgress(race.Index);
        if (raceProgress != null)
        {
          // Medals are checked from best to worst. A race with several medal flags set fires only
          // the highest one, so gold wins over silver and bronze.
          if (raceProgress.HasGold)
          {
            r.Set(hasGold, BehaviorTreeFlowResult.Success, true);
            return;
          }
          else if (raceProgress.HasSilver)
          {
            r.Set(hasSilver, BehaviorTreeFlowResult.Success, true);
            return;
          }
          else if (raceProgress.HasBronze)
          {
            r.Set(hasBronze, BehaviorTreeFlowResult.Success, true);
            return;
          }
        }

        // Reached when there is no progress entry or no medal flag is set.
        r.Set(unlocked, BehaviorTreeFlowResult.Success, true);
      }
      else
      {
        r.Set(locked, BehaviorTreeFlowResult.Success, true);
      }
    }
  }
}
