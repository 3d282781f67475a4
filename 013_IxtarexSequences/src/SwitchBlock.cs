/*
 * Routes control to the output whose name equals the string form of the valueToCompare parameter,
 * or to "default" if none matches. The list of output names is a block property. Any change
 * notification re-runs Init, which rebuilds the connections from that list in a fixed order. Run
 * then scans the current output connections by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlockAttribute("Switch", "Action")]
    public class SwitchBlock : ActionBlock
    {
        public SwitchBlock()
        {
            Text = "Switch";

            inConnection = AddInput("in");
            defaultConnection = AddOutput("default");
            outConnections = new List<Connection>();

            valueToCompareConnection = AddParameter("valueToCompare", typeof(object), false);
            // Subscribing here makes any later change, such as editing Outputs, rebuild the
            // connections.
            this.Changed += SwitchBlock_Changed;
        }

        void SwitchBlock_Changed(object sender, EventArgs e)
        {
            // Unsubscribing for the length of Init means a Changed event raised during Init does
            // not run Init again.
            Changed -= SwitchBlock_Changed;

            Init();

            Changed += SwitchBlock_Changed;
        }

        protected virtual void OnOutputsChanged()
        {
            OnChanged();
        }
        
        public override void Init()
        {
            base.Init();

            // The +1 is the default output. A count mismatch means the set of outputs changed and
            // the block's shape must be recomputed.
            if (outConnections.Count() != Outputs.Count + 1)
                NeedsResize = true;

            List<Connection> newConList = new List<Connection>() { InfoConnection, inConnection, valueToCompareConnection };

            foreach (string output in Outputs)
            {
                // Named outputs are created anew on each Init, while in, valueToCompare and
                // default keep their objects.
                newConList.Add(new Connection(output, this, ConnectionType.Output));
            }

            newConList.Add(defaultConnection);

            RefreshConnections(newConList);
            // This stays a lazy query, so each enumeration in Run reads the current Connections.
            // It includes the default output as well.
            outConnections = Connections.Where(c => c.Type == ConnectionType.Output);
        }

        /// <summary>
        /// Empty on purpose: no per-context state is needed, as the routing depends only on the
        /// value read in Run.
        /// </summary>
        public override void Init(IScriptContext context)
        {
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            object value = valueToCompareConnection.GetValue(context);

            string compareValue;

            if (value is string)
            {
                compareValue = valueToCompareConnection.GetValue(context) as string;
            }
            else
            {
                try
                {
                    // Non-string values use Convert.ToString, so 3 matches an output named "3",
                    // and number formatting follows the current culture.
                    compareValue = Convert.ToString(value);
                }
                catch (Exception e)
                {
                    throw new SequenceException("valueToCompare cannot be converted to string", e.InnerException);
                }
            }

            // The scan stops at the first name match, so if none matches the default output stays
            // selected.
            Connection outConnection = defaultConnection;
            foreach (Connection connection in outConnections)
            {
                if (connection.Name == compareValue)
                {
                    outConnection = connection;
                    break;
                }
            }   

            result.Set(outConnection);
        }

        [Ixtarex.Sequences.BlockProperty]
        public List<String> Outputs
        {
            get { return outputs; }
            set
            {
                // The incoming list is compared before duplicates are removed. A null value always
                // resets to an empty list, and ["a","a"] over ["a"] still counts as a change.
                if (value == null || outputs == null || !value.SequenceEqual(outputs))
                {
                    this.outputs = value == null ? new List<string>() : value.Distinct().ToList();

                    OnOutputsChanged();
                }
            }
        }

        private Connection valueToCompareConnection;
        private Connection inConnection;
        private Connection defaultConnection;
        private IEnumerable<Connection> outConnections;

        private List<String> outputs = new List<string>();
    }
}
