/*
 * Routes a tutorial sequence on the current state of one car. Each run looks up the car whose
 * Data.Id equals CarId in the player's progression and fires the output matching its state. The
 * block stays pending while the progression component or the car entry cannot be found.
 */
using System.Linq;

using Game.Components.PlayerProfile;
using Game.Utils.Extensions;

using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial
{
  [SequenceBlock("CarState", "Tutorial/Car")]
  public class CarStateBlock : TutorialBlock
  {
    private Connection inPin;
    private Connection progLocked;
    private Connection tokenLocked;
    private Connection unlocked;
    private Connection completed;

    [BlockProperty]
    public string CarId { get; set; }

    public CarStateBlock()
    {
      inPin = this.AddInput("in");

      progLocked = this.AddOutput("progLocked");
      tokenLocked = this.AddOutput("tokenLocked");
      unlocked = this.AddOutput("unlocked");
      completed = this.AddOutput("completed");
    }

    public override void Run(Connection input, IScriptContext context, RunResult r)
    {
      base.Run(input, context, r);

      PlayerProgressionComponent playerProgression = GameDll.World.GetPlayerProgression();
      // Progression may not exist yet, for example before the profile loads. Leaving the block
      // pending, instead of failing, lets a later run retry the lookup.
      if (playerProgression == null)
      {
        r.setPending();
        return;
      }

      // Takes the first car whose data id equals CarId. An id that matches no car keeps the block
      // pending for as long as no such entry appears.
      PlayerProgressionComponent.ICarInfo cInfo = playerProgression.CarInfos.Where(cp => cp.Data.Id == CarId).FirstOrDefault();
      if (cInfo == null)
      {
        r.setPending();
        return;
      }

      // A state outside these four cases sets no output.
      switch (cInfo.State)
      {
        case PlayerProgressionComponent.ECarInfoState.ProgLocked:
          r.Set(progLocked, BehaviorTreeFlowResult.Success, true);
          return;
        case PlayerProgressionComponent.ECarInfoState.TokenLocked:
          r.Set(tokenLocked, BehaviorTreeFlowResult.Success, true);
          return;
        case PlayerProgressionComponent.ECarInfoState.Unlocked:
          r.Set(unlocked, BehaviorTreeFlowResult.Success, true);
          return;
        case PlayerProgressionComponent.ECarInfoState.Completed:
          r.Set(completed, BehaviorTreeFlowResult.Success, true);
          return;
      }
    }
  }
}
