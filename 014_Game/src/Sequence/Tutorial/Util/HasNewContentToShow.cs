/*
 * Reads from the player profile whether new-version content should be shown and which slide set
 * belongs to it. It writes both values into result pins, then signals success on the out pin.
 */
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Util
{
	[SequenceBlock("HasNewContentToShow", "Tutorial/Utils")]
	public class HasNewContentToShow : UtilBlock
	{
		protected Connection outpin;

		protected Connection HasNewVersionToShow;
		protected Connection SlideSetName;

		public HasNewContentToShow()
		{
			outpin = AddOutput("out");

			HasNewVersionToShow = AddResult("has", typeof(bool));
			SlideSetName = AddResult("SlideSetName", typeof(string));
		}

		public override void Run(Connection input, IScriptContext context, RunResult r)
		{
			base.Run(input, context, r);

			PlayerProfileComponent playerProfileComponent = GameDll.World.GetPlayerProfile();

			HasNewVersionToShow.SetValue(playerProfileComponent.ShouldShowNewVersionContent, context);
			// With nothing to show, the name result is an empty string rather than the profile's
			// stored slide set.
			SlideSetName.SetValue(playerProfileComponent.ShouldShowNewVersionContent ? playerProfileComponent.newVersionSlideSet : "", context);

			r.Set(outpin, BehaviorTreeFlowResult.Success, true);
		}
	}
}
