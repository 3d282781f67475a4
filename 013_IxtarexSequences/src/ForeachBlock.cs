/*
 * Iterates an enumerable parameter. For each element it stores the element in the "object" result
 * and raises EventTriggered for the "foreach" event output, then continues on "out". Init(context)
 * subscribes the script context's handler to EventTriggered, and Run relies on that subscription
 * whenever the foreach output is linked or public.
 */
using System;
using System.Collections.Generic;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Foreach", "Action")]
	public class ForeachBlock : ActionBlock
	{
		public event EventTriggeredEventHandler EventTriggered;

		Connection inConnection;
		Connection outConnection;

		Connection parameterConnection;
		Connection foreachConnection;
		Connection objectConnection;

		public ForeachBlock()
		{
			inConnection = this.AddInput("in");
			outConnection = this.AddOutput("out");

			parameterConnection = this.AddParameter("enumerable", typeof(object));
			foreachConnection = AddEventOutput("foreach");
			objectConnection = this.AddResult("object", null);

			Text = "ForEach";
		}

		public override void Init(IScriptContext context)
		{
			base.Init();
			EventTriggered += context.scriptContext_EventTriggered;
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			// The as-cast to IEnumerable<object> relies on covariance, so a List<string> passes,
			// while a List<int> or an int[] yields null and throws below.
			var param = parameterConnection.GetValue(context) as IEnumerable<object>;

			if (param == null) throw new SequenceException(this, "ForeachBlock must receive an enumerable parameter.", null);

			foreach (var o in param)
			{
				// Set before the event is raised, so handlers read the current element; after a
				// non-empty loop it holds the last one.
				objectConnection.SetValue(o, context);

				if (foreachConnection.Connected || foreachConnection.IsPublic)
				{
					EventTriggered(this, new EventTriggeredEventArgs(foreachConnection, null, new Dictionary<Connection, object>()));
				}
			}

			result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
