/*
 * Forms the shared base of a sequence host, which is also its root script context. Update adds
 * each delta to a timer and then calls the host's Resume. BindEvents attaches the event blocks of
 * the sequence and its macros for one state and routes their triggers through
 * OnScriptContextTriggered, which throttles events that have a time connection. Variables live in
 * three scopes: per-host Sequence variables, Global variables held by the sequence's context, and
 * Extern variables in a static dictionary shared by all hosts.
 */
using Ixtarex.Sequences.Blocks;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Ixtarex.Sequences
{
    public class EventTriggeredEventArgs : EventArgs
    {
        public EventTriggeredEventArgs(Connection connection, Connection timeConnection, Dictionary<Connection, object> properties)
        {
            this.OutConnection = connection;
            this.TimeConnection = timeConnection;
            this.Properties = properties;
        }
        public Connection OutConnection { get; private set; }

        public Dictionary<Connection, object> Properties { get; private set; }

        public Connection TimeConnection { get; private set; }
    }

    public abstract class BaseHost : ISequenceHost, IScriptContext, IDisposable
    {
        public BaseHost(IScriptComponent owner)
        {
            this.variables = new Dictionary<string, object>();
            this.Owner = owner;
            this.lastTimeTriggerEvent = new Dictionary<Connection, float>();
        }

        public Sequence Sequence { get; set; }

        public float DeltaTime
        {
            get { return this.deltaTime; }
        }

        protected float timer { get; private set; }

        public abstract IEnumerable<SubStateMachineBlock> SubStateMachineBlocksStack { get; }

        public virtual void scriptContext_EventTriggered(object sender, EventTriggeredEventArgs e)
        {
            this.OnScriptContextTriggered(sender, e);
        }

        /// <summary>
        /// Returns false to suppress an event that fires again within its time connection's
        /// duration. The first trigger records the timer and passes; later triggers pass only when
        /// strictly more than the duration has elapsed, and then restart the window. With duration
        /// 2 and a first trigger at timer 1, a trigger at 2.5 is suppressed and one at 3.5 passes.
        /// A zero, null or non-numeric duration never throttles.
        /// </summary>
        public virtual bool OnScriptContextTriggered(object sender, EventTriggeredEventArgs e)
        {
            bool check = true;
            if (e.TimeConnection != null && e.TimeConnection.Links != null && (e.TimeConnection.Connected || e.TimeConnection.IsPublic))
            {
                object timeValue = e.TimeConnection.GetValue(this);
                if (timeValue == null) return check;

                float duration = 0.0f;
                if (timeValue is float)
                {
                    duration = (float)timeValue;
                }
                else if (timeValue is int)
                {
                    duration = Convert.ToSingle((int)timeValue, CultureInfo.InvariantCulture);
                }
                if (duration != 0)
                {
                    if (!this.lastTimeTriggerEvent.ContainsKey(e.TimeConnection))
                    {
                        lastTimeTriggerEvent.Add(e.TimeConnection, this.timer);
                    }
                    else if ((this.timer - this.lastTimeTriggerEvent[e.TimeConnection]) > duration)
                    {
                        lastTimeTriggerEvent[e.TimeConnection] = this.timer;
                    }
                    else
                    {
                        check = false;
                    }
                }
            }
            return check;
        }

        protected void BindEvents(Sequence sequence, string stateToBind, bool exitStateEventsOnly = false)
        {
            foreach (Block block in sequence.EntryPoints)
            {
                BindEventBlock(block, stateToBind, exitStateEventsOnly);
            }
            foreach (var macroBlock in sequence.MacroBlocks)
            {
                foreach (Block block in macroBlock.EntryPoints)
                {
                    BindEventBlock(block, stateToBind, exitStateEventsOnly);
                }
            }
        }

        private void BindEventBlock(Block block, string stateToBind, bool exitStateEventsOnly)
        {
            if (!(block is EventBlock))
            {
                return;
            }

            EventBlock blockAsEvent = block as EventBlock;
            bool check = false;
            bool isExitState = blockAsEvent.EventName.Value == StateMachine.EXIT_STATE_TXT;
            // Considers ordinary events when exitStateEventsOnly is false and only exit-state
            // events when it is true. An event then binds if its StatesList contains stateToBind,
            // or if both stateToBind and its States are empty.
            if (!exitStateEventsOnly && !isExitState || exitStateEventsOnly && isExitState)
            {
                check = (stateToBind == "" && blockAsEvent.States == "") || blockAsEvent.StatesList.Contains(stateToBind);
            }

            if (check)
            {
                blockAsEvent.Bind(this);
                // Triggers reach scriptContext_EventTriggered, which derived hosts may override.
                blockAsEvent.EventTriggered += this.scriptContext_EventTriggered;
            }
        }

        public abstract void Resume();

        /// <summary>
        /// Stores the delta and advances timer, the clock used for event throttling, before Resume
        /// runs, so Resume sees the new values.
        /// </summary>
        public virtual void Update(float deltaTime)
        {
            this.deltaTime = deltaTime;
            this.timer += deltaTime;
            this.Resume();
        }

        public IScriptComponent GetScriptOwner()
        {
            return this.Owner;
        }

        public IScriptComponent Owner { get; private set; }

        #region IScriptContext

        /// <summary>
        /// Static, so Extern variables are shared by every BaseHost instance.
        /// </summary>
        protected static Dictionary<string, object> globalVariables = new Dictionary<string, object>();

        /// <summary>
        /// Missing names return null. Global reads go through Sequence.Context, so Sequence must be
        /// set first. Every scope other than Extern and Global uses the per-host dictionary.
        /// </summary>
        public object GetVariable(string name, VariableContext context = VariableContext.Sequence)
        {
            object var;
            switch (context)
            {
                case VariableContext.Extern: globalVariables.TryGetValue(name, out var); break;
                case VariableContext.Global: this.Sequence.Context.GlobalVariables.TryGetValue(name, out var); break;
                default: variables.TryGetValue(name, out var); break;
            }
            return var;
        }

        /// <summary>
        /// Sequence-scope init overwrites an existing value, while Global and Extern keep the first
        /// value. Any other scope throws NotImplementedException.
        /// </summary>
        public void InitVariable(string name, object value, VariableContext context = VariableContext.Sequence)
        {
            switch (context)
            {
                case VariableContext.Sequence: this.SetVariable(variables, name, value); break;
                case VariableContext.Global: this.InitVariable(this.Sequence.Context.GlobalVariables, name, value); break;
                case VariableContext.Extern: this.InitVariable(globalVariables, name, value); break;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Always overwrites or adds, and throws NotImplementedException for any scope other than
        /// the three listed.
        /// </summary>
        public void SetVariable(string name, object value, VariableContext context = VariableContext.Sequence)
        {
            switch (context)
            {
                case VariableContext.Sequence: this.SetVariable(variables, name, value); break;
                case VariableContext.Global: this.SetVariable(this.Sequence.Context.GlobalVariables, name, value); break;
                case VariableContext.Extern: this.SetVariable(globalVariables, name, value); break;
                default: throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Writes through the public connection of the first macro whose blocks include the
        /// connection's block. With no Sequence or no containing macro, the value is dropped.
        /// </summary>
        public void SetPublicConnectionValue(Connection connection, object value)
        {
            MacroBlock containingMacroBlock = Sequence?.MacroBlocks.Find(macro => macro.Blocks.Contains(connection.Block));
            if (containingMacroBlock != null)
            {
                containingMacroBlock.GetPublicConnection(connection).SetValue(value, this);
            }
        }

        /// <summary>
        /// Returns null when there is no Sequence or no containing macro.
        /// </summary>
        public object GetPublicConnectionValue(Connection connection)
        {
            MacroBlock containingMacroBlock = Sequence?.MacroBlocks.Find(macro => macro.Blocks.Contains(connection.Block));
            return containingMacroBlock == null ? null : containingMacroBlock.GetPublicConnection(connection).GetValue(this);
        }

        private void InitVariable(Dictionary<string, object> variables, string name, object value)
        {
            if (!variables.ContainsKey(name))
            {
                variables.Add(name, value);
            }
        }

        private void SetVariable(Dictionary<string, object> variables, string name, object value)
        {
            if (variables.ContainsKey(name))
            {
                variables[name] = value;
            }
            else
            {
                variables.Add(name, value);
            }
        }

        #endregion

        public abstract event PropertyChangedEventHandler CurrentSequenceExecutedChanged;
        public abstract void SetSequence(Sequence sequence);
        public abstract bool Step();
        public abstract void Dispose();

        private float deltaTime;
        /// <summary>
        /// Holds, for each time connection, the timer value at which it last let an event through.
        /// </summary>
        protected Dictionary<Connection, float> lastTimeTriggerEvent;
        private Dictionary<string, object> variables;
    }
}
