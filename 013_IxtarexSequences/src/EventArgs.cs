/*
 * Provides the debugger side of sequences: one SequenceDebugContext per sequence file path, shared
 * through a static concurrent dictionary. Each context is reference-counted, and its entry is
 * dropped when the count returns to zero. A context records running script contexts with their
 * instance names, plus a list of breakpoints keyed by block id. Its On methods forward debugger
 * actions (break, continue, step, link used or unused) to subscribed listeners, each guarded
 * against having no subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Sequences
{
    public class ContextEventArg : EventArgs
    {
        public ContextEventArg(IScriptContext context)
        {
            this.Context = context;
        }

        public IScriptContext Context { get; private set; }
    }

    public class LinkUsedEventArg : EventArgs
    {
        public LinkUsedEventArg(string linkId, IScriptContext context)
        {
            this.LinkId = linkId;
            this.Context = context;
        }

        public string LinkId { get; private set; }

        public IScriptContext Context { get; private set; }
    }

    public class SequenceDebugContext
    {
        public event ContextEventHandler ScriptContextAdded;
        public event ContextEventHandler ScriptContextRemoved;
        public event InstanceEventHandler BreakpointReached;
        public event EventHandler Continue;
        public event EventHandler Step;
        public event LinkUsedEventHandler LinkUsed;
        public event LinkUsedEventHandler LinkUnused;

        /// <summary>
        /// Keyed by sequence file path. Entries are created in CreateContext, rekeyed on rename,
        /// and removed when a context's reference count returns to zero.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentDictionary<string, SequenceDebugContext> SequenceDebugContextDict = new System.Collections.Concurrent.ConcurrentDictionary<string, SequenceDebugContext>();

        /// <summary>
        /// Returns the registered context for the path, or registers a new one, and counts one
        /// reference either way. Each call is therefore balanced by one RemoveRef.
        /// </summary>
        public static SequenceDebugContext CreateContext(string sequenceFilePath)
        {
            SequenceDebugContext context;
            if (SequenceDebugContextDict.ContainsKey(sequenceFilePath))
            {
                context = SequenceDebugContextDict[sequenceFilePath];
            }
            else
            {
                context = new SequenceDebugContext();
                SequenceDebugContextDict.TryAdd(sequenceFilePath, context);
            }
            context.AddRef();
            return context;
        }

        /// <summary>
        /// Moves the context from the old path key to the new one, keeping its breakpoints and
        /// reference count. Nothing happens when the old name is empty or not registered.
        /// </summary>
        public static void OnSequenceFileNameChanged(string newName, string oldName)
        {
            if (!String.IsNullOrEmpty(oldName) && SequenceDebugContextDict.ContainsKey(oldName))
            {
                SequenceDebugContext context;
                if (SequenceDebugContextDict.TryRemove(oldName, out context))
                {
                    SequenceDebugContextDict.TryAdd(newName, context);
                }
            }
        }

        public SequenceDebugContext()
        {
            this.ScriptContexts = new Dictionary<IScriptContext, string>();
            breakpointList = new List<Breakpoint>();
            refCount = 0;
        }

        private void AddRef()
        {
            refCount++;
        }

        /// <summary>
        /// At zero the path is found by scanning the dictionary for this instance, because the
        /// context does not store its own key. The entry is then removed, so the next CreateContext
        /// for that path builds a fresh context with no breakpoints.
        /// </summary>
        public void RemoveRef()
        {
            refCount--;

            if (refCount == 0)
            {
                string sequencePath = SequenceDebugContextDict.FirstOrDefault(s => s.Value == this).Key;

                if (!String.IsNullOrEmpty(sequencePath))
                {
                    SequenceDebugContext context;
                    SequenceDebugContextDict.TryRemove(sequencePath, out context);
                }
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the same script context is added twice.
        /// </summary>
        public void AddScriptContext(string instanceName, IScriptContext scriptContext)
        {
            ScriptContexts.Add(scriptContext, instanceName);
            OnAddScriptContext(scriptContext);
        }

        public void RemoveScriptContext(IScriptContext scriptContext)
        {
            ScriptContexts.Remove(scriptContext);
            OnRemoveScriptContext(scriptContext);
        }

        private void OnAddScriptContext(IScriptContext context)
        {
            if (ScriptContextAdded != null) ScriptContextAdded(this, new ContextEventArg(context));
        }

        private void OnRemoveScriptContext(IScriptContext context)
        {
            if (ScriptContextRemoved != null) ScriptContextRemoved(this, new ContextEventArg(context));
        }

        public Dictionary<IScriptContext, string> ScriptContexts { get; private set; }

        public IEnumerable<Breakpoint> BreakpointList
        {
            get { return breakpointList; }
        }

        /// <summary>
        /// Keeps at most one breakpoint per block id. A second add for the same block copies
        /// Condition and Enabled onto the stored instance, raising its Changed event for each
        /// differing value. The passed instance itself is then not stored.
        /// </summary>
        public void AddBreakpoint(Breakpoint breakpoint)
        {
            Breakpoint existingBreakpoint = breakpointList.FirstOrDefault(b => b.BlockId == breakpoint.BlockId);

            if (existingBreakpoint == null)
            {
                breakpointList.Add(breakpoint);
            }
            else
            {
                existingBreakpoint.Condition = breakpoint.Condition;
                existingBreakpoint.Enabled = breakpoint.Enabled;
            }
        }

        /// <summary>
        /// Matches by block id, not by reference, so any breakpoint object for the same block
        /// removes the stored one.
        /// </summary>
        public void RemoveBreakpoint(Breakpoint breakpoint)
        {
            Breakpoint existingBreakpoint = breakpointList.FirstOrDefault(b => b.BlockId == breakpoint.BlockId);

            if (existingBreakpoint != null)
            {
                breakpointList.Remove(existingBreakpoint);
            }
        }

        public void OnBreak(string instanceName, string blockId)
        {
            if (BreakpointReached != null)
            {
                BreakpointReached(this, new InstanceEventArgs(instanceName, blockId));
            }
        }

        public void OnContinue()
        {
            if (Continue != null)
            {
                Continue(this, EventArgs.Empty);
            }
        }

        public void OnStep()
        {
            if (Step != null)
            {
                Step(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Links without SerialHints raise no event, because the event carries the hints' id.
        /// </summary>
        public void OnLinkUsed(Link link, IScriptContext context)
        {
            if ((link.SerialHints != null) && (LinkUsed != null))
            {
                LinkUsed(this, new LinkUsedEventArg(link.SerialHints.Id, context));
            }
        }

        public void OnLinkUnused(Link link, IScriptContext context)
        {
            if ((link.SerialHints != null) && (LinkUnused != null))
            {
                LinkUnused(this, new LinkUsedEventArg(link.SerialHints.Id, context));
            }
        }

        private List<Breakpoint> breakpointList;
        private int refCount;
    }
}
