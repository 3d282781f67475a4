/*
 * Action block that sends the flow to one of Count outputs, chosen uniformly at random. Whenever
 * Count changes, Init rebuilds the outputs, named 0 to Count minus 1, and Run picks one using this
 * block's own Random.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    [SequenceBlock("Random switch", "Action")]
    public class RandomSwitchBlock : ActionBlock
    {
        public RandomSwitchBlock()
            : base()
        {
            Text = "Random switch";
            inConnection = AddInput("in");
            outConnections = new List<Connection>();
            // Set before the Changed handler is hooked, so the constructor does not trigger Init.
            Count = 1;
            Changed += RandomSwitchBlock_Changed;
            rand = new System.Random();
        }

        private void RandomSwitchBlock_Changed(object sender, EventArgs e)
        {
            Changed -= RandomSwitchBlock_Changed;
            Init();
            Changed += RandomSwitchBlock_Changed;
        }

        protected virtual void OnCountChanged()
        {
            if (CountChanged != null)
            {
                CountChanged(this, EventArgs.Empty);
            }
            this.OnChanged();
        }

        public override void Init()
        {
            base.Init();
            // Flags the block when the number of outputs is about to change.
            if (outConnections.Count() != Count)
            {
                NeedsResize = true;
            }
            List<Connection> connections = new List<Connection>() { InfoConnection, inConnection};
            for (int i=0; i<Count; i++)
            {
                connections.Add(new Connection(i.ToString(), this, ConnectionType.Output, null));
            }
            RefreshConnections(connections);
            // This is a lazy query over Connections, evaluated again on each Run.
            outConnections = Connections.Where(c => c.Type == ConnectionType.Output);
        }

        public override void Init(IScriptContext context)
        {
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            // The upper bound of Next is exclusive, so with Count 3 the index is 0, 1 or 2. Count
            // must be at least 1 for ElementAt to find an output.
            int index = rand.Next(0, Count);
            result.Set(outConnections.ElementAt(index), BehaviorTreeFlowResult.Undefined);
        }

        [BlockProperty]
        public int Count
        {
            get { return count; }
            set
            {
                count = value;
                OnCountChanged();
            }
        }

        public event EventHandler<EventArgs> CountChanged;
        int count;
        Connection inConnection;
        IEnumerable<Connection> outConnections;

        System.Random rand;
    }

}
