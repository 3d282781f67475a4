/*
 * Routes successive runs to successive outputs. Run k after Init(context), counting from 0, leaves
 * through output k; once Count outputs are used, every further run leaves through the last output,
 * "default". Init() rebuilds the connection list from Count, with the numbered outputs followed by
 * "default".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
	[SequenceBlock("Incremental switch", "Action")]
	public class IncrementalSwitchBlock : ActionBlock
	{
		public event EventHandler<EventArgs> CountChanged;

		int count;
		[BlockProperty()]
		public int Count
		{
			get { return count; }
			set
			{
				count = value;
				OnCountChanged();
			}
		}

		Connection inConnection;
		IEnumerable<Connection> outConnections;

		int currentCount;

		public IncrementalSwitchBlock() :
			base()
		{
			this.Text = "Incremental switch";

			this.inConnection = this.AddInput("in");

			this.outConnections = new List<Connection>();

			// Assigned before the Changed handler is subscribed, so this assignment does not reach
			// IncrementalSwitchBlock_Changed.
			Count = 0;
			Changed += IncrementalSwitchBlock_Changed;
			currentCount = 0;
		}

		void IncrementalSwitchBlock_Changed(object sender, EventArgs e)
		{
			this.Changed -= IncrementalSwitchBlock_Changed;
			Init();
			this.Changed += IncrementalSwitchBlock_Changed;
		}

		protected virtual void OnCountChanged()
		{
			if (CountChanged != null) CountChanged(this, EventArgs.Empty);
			OnChanged();
		}

		public override void Init()
		{
			base.Init();

			if (this.outConnections.Count() != Count + 1)
			{
				this.NeedsResize = true;
			}

			List<Connection> list = new List<Connection>() { InfoConnection, inConnection };

			for (int i = 0; i < Count; ++i)
			{
				list.Add(new Connection("" + i, this, ConnectionType.Output));
			}

			list.Add(new Connection("default", this, ConnectionType.Output));
			RefreshConnections(list);

			// Where is deferred, so outConnections re-reads Connections on each use rather than
			// holding a snapshot.
			this.outConnections = Connections.Where(c => c.Type == ConnectionType.Output);
		}

		public override void Init(IScriptContext context)
		{
			currentCount = 0;
		}

		public override void Run(Connection input, IScriptContext context, RunResult result)
		{
			Connection outConnection;
			// With Count 2, runs go to outputs 0 and 1, then to the default output on the third
			// and every later run, until Init(context) resets currentCount.
			if (currentCount < Count)
			{
				outConnection = this.outConnections.ElementAt(currentCount);
			}
			else
			{
				outConnection = this.outConnections.Last();
			}

			currentCount += 1;


			result.Set(outConnection, BehaviorTreeFlowResult.Undefined, true, fireAndForget: false);
		}
	}
}
