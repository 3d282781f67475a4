/*
 * Splits a Vector3 into its three float components for a sequence graph. The constructor registers
 * the flow pins, three float results and one Vector3 parameter. Each Run reads the parameter from
 * the script context, writes X, Y and Z into the results, then signals success on the out pin.
 */
using System;
using Ixtarex.Engine;
using Ixtarex.Sequences;

namespace Game.Sequence.Tutorial.Util
{
	[SequenceBlock("Decompose", "Action/Vector3 Operations")]
	public class Decompose : ActionBlock
	{
		protected Connection inConnection;
		protected Connection outConnection;
		private Connection vector3Connection;

		protected Connection X;
		protected Connection Y;
		protected Connection Z;

		public Decompose()
		{
			outConnection = AddOutput("out");
			inConnection = AddInput("in");

			X = AddResult("X", typeof(float));
			Y = AddResult("Y", typeof(float));
			Z = AddResult("Z", typeof(float));

			vector3Connection = AddParameter("vector3", typeof(Vector3));
		}

		public override void Run(Connection input, IScriptContext context, RunResult r)
		{
			Vector3 v3 = (Vector3)vector3Connection.GetValue(context);

			X.SetValue(v3.X, context);
			Y.SetValue(v3.Y, context);
			Z.SetValue(v3.Z, context);

			r.Set(outConnection, BehaviorTreeFlowResult.Success, true);
		}
	}
}
