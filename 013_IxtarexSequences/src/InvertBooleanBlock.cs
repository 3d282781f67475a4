/*
 * Negates a boolean parameter: Run reads "boolean", writes its inverse to the "result" connection
 * and continues on "out".
 */
using System;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Invert Boolean", "Action")]
	class InvertBooleanBlock : ActionBlock
	{
		//! Input and output connections
		private Connection inConnection;
		private Connection outConnection;

		//! Boolean parameter to invert
		private Connection resultConnection;
		private Connection parameterConnection;

		//! Gets the text of the node
		public override string Text
		{
			get
			{
				return "Invert";
			}
		}

		public InvertBooleanBlock() :
			base()
		{
			this.inConnection = this.AddInput("in");
			this.outConnection = this.AddOutput("out");
			this.resultConnection = AddResult("result", typeof(bool));
			this.parameterConnection = AddParameter("boolean", typeof(bool));
		}

		//! Run the node
		//! @param context the script context
		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			// Throws a SequenceException when the parameter is neither linked nor public, before
			// any value is read.
			if (!this.parameterConnection.Connected && !this.parameterConnection.IsPublic)
			{
				throw new SequenceException(this, "InvertBooleanBlock must receive a boolean parameter.", null);
			}

			// The unboxing cast throws NullReferenceException on a null value and
			// InvalidCastException on a non-bool value.
			bool inputParameter = (bool)this.parameterConnection.GetValue(context);

			if (resultConnection != null)
			{
				this.resultConnection.SetValue(!inputParameter, context);
			}

			result.Set(this.outConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
