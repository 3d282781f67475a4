/*
 * Marks the new-version content as seen on the player profile taken from the game world, then
 * signals success on the out pin so the sequence continues.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Util
{
	[SequenceBlock("SetNewContentSeen", "Tutorial/Utils")]
	public class SetNewContentSeen : UtilBlock
	{
		protected Connection outpin;

		public SetNewContentSeen()
		{
			outpin = AddOutput("out");
		}

		public override void Run(Connection input, IScriptContext context, RunResult r)
		{
			base.Run(input, context, r);

			PlayerProfileComponent playerProfileComponent = GameDll.World.GetPlayerProfile();

			playerProfileComponent.SetNewContentSeen();

			r.Set(outpin, BehaviorTreeFlowResult.Success, true);
		}
	}
}
