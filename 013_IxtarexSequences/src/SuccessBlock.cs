/*
 * A behaviour-tree leaf that always reports Success: Run sets OutConnection with
 * BehaviorTreeFlowResult.Success and does nothing else. Its Text is its Name, and setting Name
 * raises NameChanged with the old and new values, then OnChanged.
 */
namespace Ixtarex.Sequences
{
	[SequenceBlock("Success", "Behaviour Tree/Leaf")]
	public class SuccessBlock : ActionBlock
	{
		public event PropertyChangedEventHandler NameChanged;

		public Connection InConnection { get; private set; }
		public Connection OutConnection { get; private set; }

		public SuccessBlock()
		{
			InConnection = this.AddFlowInput("in");
			OutConnection = this.AddOutput("out");

			// Goes through the Name setter, so OnNameChanged already runs during construction.
			Name = "Sucess";
		}

		protected virtual void OnNameChanged(string oldValue, string newValue)
		{
			if (NameChanged != null) NameChanged(this, new PropertyChangedEventArgs(oldValue, newValue));
			OnChanged();
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			var res = BehaviorTreeFlowResult.Success;
			result.Set(OutConnection, res, true, false);
		}

		public override string Text
		{
			get { return Name; }
		}

		[BlockProperty()]
		public override string Name
		{
			get
			{
				return name;
			}
			set
			{
				var oldValue = name;
				name = value;
				OnNameChanged(oldValue, value);
			}
		}
	}
}
