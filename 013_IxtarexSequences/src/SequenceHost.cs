/*
 * Runs a Sequence for one owner by turning triggered event blocks into Fibers and tracking which
 * sequence is executing. subStateMachineBlocksStackTemp holds the active SubStateMachineBlocks
 * with the newest at index 0, plus an entry for the root sequence that SetSequence creates. When
 * the optional state machine changes state, events are unbound, stale stack entries dropped and
 * events bound again for the new state. Completed fibers are pooled per sequence, Pending fibers
 * run again on the next Resume, and a fiber stopped at a breakpoint is held for Step and Resume.
 * SetSequence must run before any event fires, since it creates the fiber pool.
 */
namespace Ixtarex.Sequences
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ixtarex.Sequences.Blocks;

    public class SequenceHost : BaseHost
    {
        /// <summary>
        /// The fiber last stopped at a breakpoint; RunFiber clears it before every run and sets it
        /// again only on another breakpoint.
        /// </summary>
        Fiber currentDebugFiber;
        const int maxTimeToLive = 32;
        public List<SubStateMachineBlock> subStateMachineBlocksStackTemp;
        IStateMachine stateMachine;

        /// <summary>
        /// Swapped with currentFibers by Resume: RunFiber appends Pending fibers here, and the next
        /// Resume runs them from currentFibers.
        /// </summary>
        List<Fiber> pendingFibers = new List<Fiber>();
        List<Fiber> currentFibers = new List<Fiber>();
        Sequence currentSequenceExecuted;
        /// <summary>
        /// Stack entries queued by BindEvents and taken off the stack on the next state change;
        /// SubStateMachineBlocksStack hides them in the meantime.
        /// </summary>
        List<SubStateMachineBlock> subStatesToRemoveInStack;
        List<Connection> resumeFibers;

        const int maxFibersInPool = 5;
        /// <summary>
        /// Holds one stack of reusable fibers per sequence; the CurrentSequenceExecuted setter
        /// creates a sequence's stack the first time that sequence becomes current.
        /// </summary>
        Dictionary<Sequence, Stack<Fiber>> fiberPool;
        /// <summary>
        /// The debug contexts this host registered with, so that Dispose can remove the host from
        /// each of them.
        /// </summary>
        HashSet<SequenceDebugContext> debugContextsAdded;
        /// <summary>
        /// Hosts made and not yet disposed; the shared globals are cleared when the last one goes.
        /// </summary>
        static int liveHosts;

        /// <summary>
        /// Subscribes to ChangingState only when a state machine is given; without one, events stay
        /// bound as SetSequence left them.
        /// </summary>
        public SequenceHost(IScriptComponent owner, IStateMachine stateMachine = null)
            : base(owner)
        {
            this.stateMachine = stateMachine;

            if (this.stateMachine != null)
            {
                this.stateMachine.ChangingState += this.stateMachine_StateChanging;
            }

            this.subStateMachineBlocksStackTemp = new List<SubStateMachineBlock>();
            this.subStatesToRemoveInStack = new List<SubStateMachineBlock>();
            this.resumeFibers = new List<Connection>();
            this.debugContextsAdded = new HashSet<SequenceDebugContext>();

            this.currentDebugFiber = null;
            System.Threading.Interlocked.Increment(ref liveHosts);
        }

        /// <summary>
        /// Events are unbound before the state machine handler is detached. Setting
        /// CurrentSequenceExecuted to null raises CurrentSequenceExecutedChanged when a sequence
        /// was current.
        /// </summary>
        public override void Dispose()
        {
            this.UnbindEvents();

            if (this.stateMachine != null)
            {
                this.stateMachine.ChangingState -= this.stateMachine_StateChanging;
            }

            this.CurrentSequenceExecuted = null;

            foreach (var item in this.debugContextsAdded)
            {
                item.RemoveScriptContext(this);
            }

            // The shared globals are cleared only with the last host, as every other host reads
            // them as well.
            if (System.Threading.Interlocked.Decrement(ref liveHosts) == 0)
                SequenceHost.globalVariables.Clear();
        }

        /// <summary>
        /// Replaces the fiber pool, so fibers pooled for an earlier sequence are dropped. The root
        /// sequence is wrapped in a new SubStateMachineBlock with an empty State and becomes the
        /// only stack entry. Assigning CurrentSequenceExecuted creates its pool stack before events
        /// are bound.
        /// </summary>
        public override void SetSequence(Sequence sequence)
        {
            this.fiberPool = new Dictionary<Sequence, Stack<Fiber>>();

            this.Sequence = sequence;
            this.subStateMachineBlocksStackTemp.Clear();
            SubStateMachineBlock sm = new SubStateMachineBlock();
            sm.State = "";
            sm.SetSubSequence(sequence);
            this.subStateMachineBlocksStackTemp.Insert(0, sm);
            this.CurrentSequenceExecuted = this.Sequence;
            this.BindEvents();
        }

        /// <summary>
        /// The order matters: events are unbound while the stack still reflects the old state, the
        /// entries queued by the last binding are removed, and only then are events bound for the
        /// transition.
        /// </summary>
        void stateMachine_StateChanging(object sender, StateChangedEventArgs e)
        {
            this.UnbindEvents();

            foreach (var item in this.subStatesToRemoveInStack)
            {
                this.subStateMachineBlocksStackTemp.Remove(item);
            }

            this.subStatesToRemoveInStack.Clear();

            this.lastTimeTriggerEvent.Clear();
            this.BindEvents(e.PreviousState, e.NewState);
        }

        /// <summary>
        /// Walks the stack from index 0 and binds each level's sub-sequence with the State of the
        /// entry before it, or previousState for the first level, queuing that earlier entry for
        /// removal. The walk stops at the level that runs CurrentSequenceExecuted. The current
        /// sequence is then bound for newState, and if one of its SubStateMachineBlocks has State
        /// equal to newState, that block is pushed at index 0 and its sub-sequence bound with an
        /// empty state.
        /// </summary>
        void BindEvents(string previousState = "", string newState = "")
        {
            foreach (var subStateMachineBlock in this.subStateMachineBlocksStackTemp)
            {
                string state = previousState;
                if (subStateMachineBlock != this.subStateMachineBlocksStackTemp.First())
                {
                    var previous = this.subStateMachineBlocksStackTemp[this.subStateMachineBlocksStackTemp.IndexOf(subStateMachineBlock) - 1];

                    state = previous.State;

                    this.subStatesToRemoveInStack.Add(previous);
                }

                this.BindEvents(subStateMachineBlock.SubSequence, state, true);

                if (subStateMachineBlock.SubSequence == this.CurrentSequenceExecuted)
                {
                    break;
                }
            }

            this.BindEvents(this.CurrentSequenceExecuted, newState, false);

            //Bind SM
            //Check states first
            SubStateMachineBlock subStateMachineBlock2 = this.CurrentSequenceExecuted.Blocks.OfType<SubStateMachineBlock>().FirstOrDefault(
                b => b.State == newState);
            if (subStateMachineBlock2 != null)
            {
                this.subStateMachineBlocksStackTemp.Insert(0, subStateMachineBlock2);

                // The block is already on the stack when this exception is thrown.
                if (subStateMachineBlock2.SubSequence == null)
                {
                    throw new SequenceException(subStateMachineBlock2, "SubSequence not set.");
                }
                this.BindEvents(subStateMachineBlock2.SubSequence, "", false);
            }
        }

        /// <summary>
        /// Does anything only when the base class accepts the trigger. The stack is searched only
        /// when it holds more than the root entry or its single entry is not the root sequence; the
        /// fiber then runs in the sequence that contains the triggering output connection's block.
        /// Otherwise, or when no entry matches, the root Sequence is used.
        /// </summary>
        public override bool OnScriptContextTriggered(object sender, EventTriggeredEventArgs e)
        {
            bool result = base.OnScriptContextTriggered(sender, e);
            if (result)
            {
                //hook up debug context to the sequence executed before something on it triggers it (this must work in PC Editor too)
                Sequence seqThatNeedsToBeExecuted = this.Sequence;
                if (this.subStateMachineBlocksStackTemp.Count > 0)
                {
                    //Multiple sub-state machines, or even one that is different than the Player
                    if (this.subStateMachineBlocksStackTemp.Count > 1 ||
                        (this.subStateMachineBlocksStackTemp[0].SubSequence != this.Sequence))
                    {
                        SubStateMachineBlock sm = this.subStateMachineBlocksStackTemp.FirstOrDefault(sm2 => sm2.SubSequence.Blocks.Contains(e.OutConnection.Block));
                        if (sm != null)
                        {
                            seqThatNeedsToBeExecuted = sm.SubSequence;
                        }
                    }
                }
                // Must be set before CreateFiber, which takes its pool stack from
                // CurrentSequenceExecuted and relies on this setter having created it.
                this.CurrentSequenceExecuted = seqThatNeedsToBeExecuted;

                Fiber fiber = this.CreateFiber(this, e.OutConnection, this.CurrentSequenceExecuted);

                //Init event with properties from EventBlock
                foreach (var item in e.Properties)
                {
                    // Each property carried by the event is written into the new fiber before it
                    // runs.
                    item.Key.SetValue(item.Value, fiber);
                }

                this.RunFiber(fiber);
            }

            return result;
        }

        /// <summary>
        /// Reuses a pooled fiber of the current sequence when one is available; in both cases Init
        /// prepares it for the given parent context and start connection.
        /// </summary>
        Fiber CreateFiber(IScriptContext parentContext, Connection startConnection, Sequence sequence)
        {
            Fiber fiber;
            if (this.fiberPool[this.CurrentSequenceExecuted].Count > 0)
            {
                fiber = this.fiberPool[this.CurrentSequenceExecuted].Pop();
            }
            else
            {
                fiber = new Fiber(sequence);
            }

            fiber.Init(parentContext, startConnection);

            return fiber;
        }

        /// <summary>
        /// Covers the sequence's own entry points and the entry points of each of its macro blocks.
        /// </summary>
        void UnbindEvents(Sequence sequence, bool stateChangingEventsOnly = false)
        {
            foreach (Block block in sequence.EntryPoints)
            {
                this.UnbindEventBlock(block, stateChangingEventsOnly);
            }

            foreach (MacroBlock macroBlock in sequence.MacroBlocks)
            {
                foreach (Block macroEntryBlock in macroBlock.EntryPoints)
                {
                    this.UnbindEventBlock(macroEntryBlock, stateChangingEventsOnly);
                }
            }
        }

        void UnbindEventBlock(Block block, bool stateChangingEventsOnly)
        {
            if (!(block is EventBlock))
            {
                return;
            }
            EventBlock eventBlock = block as EventBlock;
            // With stateChangingEventsOnly set, only blocks whose EventName is the exit or enter
            // state text are unbound and detached; the others stay bound.
            if (!stateChangingEventsOnly || eventBlock.EventName.Value == StateMachine.EXIT_STATE_TXT || eventBlock.EventName.Value == StateMachine.ENTER_STATE_TXT)
            {
                eventBlock.Unbind();
                eventBlock.EventTriggered -= this.scriptContext_EventTriggered;
            }
        }

        /// <summary>
        /// Iterates from the root end of the stack toward index 0. Levels above the executing
        /// sequence lose only their enter and exit events. From the first level that runs
        /// CurrentSequenceExecuted, or at index 0, all events are unbound, and the flag stays false
        /// for the rest of the walk. For a stack [inner, root] with inner executing, root keeps its
        /// ordinary events and inner loses all of them.
        /// </summary>
        void UnbindEvents()
        {
            bool stateChangingEventsOnly = true;
            foreach (SubStateMachineBlock block in this.subStateMachineBlocksStackTemp.AsEnumerable().Reverse()) //Reverse the array - start from the bottom so that we unbind the correct events (events like state changing, should be triggered before we unbind any other)
            {
                if (block.SubSequence == this.CurrentSequenceExecuted || block == this.subStateMachineBlocksStackTemp.First())
                {
                    stateChangingEventsOnly = false;
                }

                this.UnbindEvents(block.SubSequence, stateChangingEventsOnly);
            }
        }

        public System.Object FindObject(string objectName)
        {
            if (objectName == "!owner")
            {
                return this.Owner;
            }
            else
            {
                return this.Owner;
            }
        }

        /// <summary>
        /// Returns false when no fiber is paused; otherwise runs the paused fiber with stop set and
        /// returns true unless it reaches a breakpoint again.
        /// </summary>
        public override bool Step()
        {
            if (this.currentDebugFiber == null)
            {
                return false;
            }
            return this.RunFiber(this.currentDebugFiber, stop: true) != FiberResult.Breakpoint;
        }

        /// <summary>
        /// The paused debug fiber resumes first; if it goes Pending, it joins the list that the
        /// swap below moves into currentFibers.
        /// </summary>
        public override void Resume()
        {
            if (this.currentDebugFiber != null)
            {
                this.RunFiber(this.currentDebugFiber, resume: true);
            }

            // After the swap, fibers that were pending are in currentFibers and pendingFibers is
            // empty, so fibers that go Pending again during the loop wait for the next Resume
            // instead of joining the list being iterated.
            var temp = this.pendingFibers;
            this.pendingFibers = this.currentFibers;
            this.currentFibers = temp;
            this.pendingFibers.Clear();

            foreach (var fiber in this.currentFibers)
            {
                if (this.RunFiber(fiber, resume: true) == FiberResult.Breakpoint)
                {
                    break;
                }
            }
        }

        void RunEvent(Block eventBlock)
        {
            if (!(eventBlock is EventBlock))
            {
                throw new SequenceException("Not an event block");
            }
        }

        /// <summary>
        /// Every run makes the fiber's sequence current. The result decides where the fiber goes:
        /// on Breakpoint it is held for debugging, on Pending it is queued for Resume, and on
        /// Completed it is pushed back into its sequence's pool while the pool dictionary has fewer
        /// than maxFibersInPool entries.
        /// </summary>
        FiberResult RunFiber(Fiber fiber, bool resume = false, bool stop = false)
        {
            this.currentDebugFiber = null;
            this.CurrentSequenceExecuted = fiber.Sequence;
            FiberResult result = fiber.Run(resume, stop);
            if (result == FiberResult.Breakpoint)
            {
                this.currentDebugFiber = fiber;
            }
            else if (result == FiberResult.Pending)
            {
                this.pendingFibers.Add(fiber);
            }
            else if (result == FiberResult.Completed && this.fiberPool.Count < SequenceHost.maxFibersInPool)
            {
                this.fiberPool[this.CurrentSequenceExecuted].Push(fiber);
            }

            return result;
        }

        /// <summary>
        /// Leaves out entries queued for removal that stay on the stack until the next state
        /// change.
        /// </summary>
        public override IEnumerable<SubStateMachineBlock> SubStateMachineBlocksStack
        {
            get { return this.subStateMachineBlocksStackTemp.Where(s => this.subStatesToRemoveInStack.Contains(s) == false); }
        }

        public override event PropertyChangedEventHandler CurrentSequenceExecutedChanged;

        public override string ToString()
        {
            return this.GetScriptOwner().GetGameObjectName();
        }

        /// <summary>
        /// Registers this host with a sequence's debug context the first time that sequence becomes
        /// current, then raises the change event with the old and new values.
        /// </summary>
        void OnCurrentSequenceExecutedChanged(Sequence oldSequence, Sequence newSequence)
        {
            if (newSequence != null && newSequence.DebugContext != null && !this.debugContextsAdded.Contains(newSequence.DebugContext))
            {
                newSequence.DebugContext.AddScriptContext(this.GetScriptOwner().GetGameObjectName(), this);
                this.debugContextsAdded.Add(newSequence.DebugContext);
            }

            if (this.CurrentSequenceExecutedChanged != null)
            {
                this.CurrentSequenceExecutedChanged(this, new PropertyChangedEventArgs(oldSequence, newSequence));
            }
        }

        public Sequence CurrentSequenceExecuted
        {
            get
            {
                return this.currentSequenceExecuted;
            }

            // Makes sure a pool stack exists for any non-null sequence before it becomes current.
            // The event is raised before the field is updated, so a handler that reads
            // CurrentSequenceExecuted still sees the old sequence.
            private set
            {
                if (value != this.currentSequenceExecuted)
                {
                    if (value != null)
                    {
                        Stack<Fiber> stack;
                        this.fiberPool.TryGetValue(value, out stack);

                        if (stack == null)
                        {
                            stack = new Stack<Fiber>();
                            this.fiberPool.Add(value, stack);
                        }
                    }

                    this.OnCurrentSequenceExecutedChanged(this.currentSequenceExecuted, value);
                    this.currentSequenceExecuted = value;
                }
            }
        }
    }
}
