/*
 * Runs one flow path of a sequence as a script context of its own. Fiber-scope variables stay on
 * the fiber, while other scopes, the owner, the time and ToString go to the parent context given
 * in Init. Run walks FiberNodes depth-first: it skips jump blocks, unwraps macro blocks while
 * stacking them in traversedMacros, and runs each ActionBlock it reaches. Actions that report not
 * completed become the root nodes of the next Run, signalled by a Pending result. Each FiberNode
 * iterates the candidate connections of its block through an IFiberNodeController.
 */
using Ixtarex.Sequences.Blocks;
using System;
using System.Collections.Generic;

namespace Ixtarex.Sequences
{
    public class Fiber : IScriptContext
    {
        public Fiber(Sequence sequence)
        {
            this.Sequence = sequence;
            this.splits = new List<Connection>();
            this.pendingSplits = new List<Connection>();
            this.flowBlockStack = new Stack<FlowBlock>();
            this.variables = new Dictionary<string, object>();
            this.fiberNodes = new List<FiberNode>();
            this.pendingConnections = new List<Connection>();
        }

        /// <summary>
        /// Must be called before Run and may be called again to reuse the fiber. It replaces the
        /// parent context, clears fiber-scope variables and leaves a single root node for
        /// startConnection.
        /// </summary>
        public void Init(IScriptContext parentContext, Connection startConnection)
        {
            this.parentContext = parentContext;
            this.splits.Clear();
            this.splits.Add(startConnection);
            this.variables.Clear();
            this.fiberNodes.Clear();
            this.fiberNodes.Add(CreateFiberNode(null, startConnection));
        }

        private FiberNode CreateFiberNode(FiberNode parent, Connection connection)
        {
            FiberNode newNode = new FiberNode(connection);
            newNode.Init(parent);
            return newNode;
        }

        /// <summary>
        /// Follows chains of jump blocks through the first link of each jump's out connection. For
        /// A to Jump1 to Jump2 to B the loop steps twice and returns B's input. An unlinked jump
        /// yields null.
        /// </summary>
        private Connection processJumpBlock(Connection input, IScriptContext context)
        {
            while (input != null && input.Block is JumpBlock)
            {
                List<Link> links = (input.Block as JumpBlock).OutConnection.LinksList;
                Link link = links.Count > 0 ? links[0] : null;
                input = link?.Target;
            }
            return input;
        }

        private void SetUnusedLink(Link link, IScriptContext context)
        {
        }

        /// <summary>
        /// Each root node present when the outer loop starts is walked until its connections are
        /// exhausted, then removed. Inside that walk, node moves to a child, a parent or null after
        /// each action.
        /// </summary>
        public FiberResult Run(bool resuming = false, bool step = false)
        {
            pendingConnections.Clear();
            while (fiberNodes.Count > 0)
            {
                FiberNode node = fiberNodes[0];
                Connection c = node.GetCurrentConnection();
                while (c != null)
                {
                    c = processJumpBlock(c, parentContext);
                    // A jump chain that leads nowhere moves on to the node's next connection
                    // instead of ending the walk.
                    if (c == null)
                    {
                        node.MoveToNextConnection();
                        c = node.GetCurrentConnection();
                        continue;
                    }

                        // Unwraps macro blocks to their inner connection, remembering each
                        // macro entered so its public connections can be mapped back when
                        // leaving it.
                        c = ProcessMacroBlockIfAny(c, parentContext, out MacroBlock processedMacroBlock);
                    if (processedMacroBlock != null)
                    {
                        traversedMacros.Push(processedMacroBlock);
                    }

                    // The node is advanced before the action runs, so when control climbs back to
                    // it, GetCurrentConnection yields the following sibling rather than the one
                    // just run.
                    node.MoveToNextConnection();

                    RunResult runResult = new RunResult();

                    // Reaching a block that is not an action ends the walk of the current root
                    // node.
                    if (!(c.Block is ActionBlock))
                    {
                        break;
                    }

                    (c.Block as ActionBlock).Run(c, this, runResult);
                    if (runResult.Terminated)
                    {
                        break;
                    }

                    // An incomplete action is remembered so the next Run restarts at this
                    // connection.
                    if (!runResult.Completed)
                    {
                        pendingConnections.Add(c);
                    }

                    // A defined behaviour-tree result climbs the node chain, and each FlowBlock
                    // ancestor may transform it. While it stays defined, the walk is moved to that
                    // ancestor's parent and no child is created. If it becomes Undefined, climbing
                    // stops when the ancestor still has a current connection; otherwise the
                    // ancestor's DefaultResult replaces it and climbing continues.
                    if (runResult.FlowResult != BehaviorTreeFlowResult.Undefined)
                    {
                        for (FiberNode parent = node; parent != null; parent = parent.Parent)
                        {
                            FlowBlock fb = parent.Block as FlowBlock;
                            if (fb != null)
                            {
                                runResult.FlowResult = fb.ProcessResult(runResult.FlowResult, this);
                                if (runResult.FlowResult != BehaviorTreeFlowResult.Undefined)
                                {
                                    node = parent.Parent;
                                    runResult.NextConnection = null;
                                }
                                else
                                {
                                    c = parent.GetCurrentConnection();
                                    if (c != null)
                                    {
                                        break;
                                    }
                                    runResult.FlowResult = fb.DefaultResult(this);
                                }
                            }
                        }
                    }

                    // A next connection becomes a child node. Inside a macro, if the connection
                    // maps to a public connection of the innermost macro, the walk leaves that
                    // macro: the public connection is used instead and the macro is popped.
                    if (runResult.NextConnection != null)
                    {
                        if (traversedMacros.Count > 0)
                        {
                            Connection publicConnection = traversedMacros.Peek().GetPublicConnection(runResult.NextConnection);
                            if (publicConnection != null)
                            {
                                runResult.NextConnection = publicConnection;
                                traversedMacros.Pop();
                            }
                        }

                        node = CreateFiberNode(node, runResult.NextConnection);
                    }

                    // node is null when a flow result climbed past the root, which ends this
                    // root's walk.
                    if (node == null)
                    {
                        break;
                    }

                    // Decides where to continue. If the current node has no connection, or one
                    // with no links, the walk climbs parents until one has a current connection;
                    // if none does, c ends null and the walk ends. The trailing break makes this
                    // loop run at most once.
                    c = node.GetCurrentConnection();
                    while (c == null || c.LinksList.Count == 0)
                    {
                        c = null;
                        while (node.Parent != null)
                        {
                            node = node.Parent;
                            c = node.GetCurrentConnection();

                            if (c != null)
                            {
                                break;
                            }
                        }
                        break;
                    }
                }
                fiberNodes.RemoveAt(0);
            }

            // Each incomplete action becomes a fresh root node, to be resumed by the next Run.
            if (pendingConnections.Count > 0)
            {
                for (int i = 0; i < pendingConnections.Count; i++)
                {
                    fiberNodes.Add(CreateFiberNode(null, pendingConnections[i]));
                }
                return FiberResult.Pending;
            }

            // Macro nesting is cleared only when nothing is pending, so resumed actions keep the
            // macro stack they were in.
            if (traversedMacros.Count > 0)
            {
                traversedMacros.Clear();
            }

            return FiberResult.Completed;
        }

        /// <summary>
        /// Replaces each macro-block connection with the original connection it maps to, repeating
        /// while the result still lies on a macro. Outer macros are pushed here, and the innermost
        /// is returned for the caller to push, so it ends on top of the stack.
        /// </summary>
        private Connection ProcessMacroBlockIfAny(Connection input, IScriptContext context, out MacroBlock processedMacroBlock)
        {
            MacroBlock macroBlock;
            processedMacroBlock = null;
            while (input != null)
            {
                macroBlock = input.Block as MacroBlock;
                if (macroBlock != null)
                {
                    if (processedMacroBlock != null)
                    {
                        traversedMacros.Push(processedMacroBlock);
                    }
                    processedMacroBlock = macroBlock;
                    input = macroBlock.GetOriginalConnection(input);
                    continue;
                }
                break;
            }
            return input;
        }

        /// <summary>
        /// Fiber scope is read from this fiber, and a missing name returns null. Every other scope
        /// goes to the parent context.
        /// </summary>
        public object GetVariable(string name, VariableContext context = VariableContext.Sequence)
        {
            if (context == VariableContext.Fiber)
            {
                object variable;
                this.variables.TryGetValue(name, out variable);
                return variable;
            }
            else
            {
                return this.parentContext.GetVariable(name, context);
            }
        }

        /// <summary>
        /// Fiber-scope init keeps an existing value, whereas SetVariable overwrites it.
        /// </summary>
        public void InitVariable(string name, object value, VariableContext context = VariableContext.Sequence)
        {
            if (context == VariableContext.Fiber)
            {
                if (!variables.ContainsKey(name))
                {
                    variables.Add(name, value);
                }
            }
            else
            {
                this.parentContext.InitVariable(name, value, context);
            }
        }


        public void SetVariable(string name, object value, VariableContext context = VariableContext.Sequence)
        {
            if (context == VariableContext.Fiber)
            {
                if (variables.ContainsKey(name))
                {
                    this.variables[name] = value;
                }
                else
                {
                    this.variables.Add(name, value);
                }
            }
            else
            {
                this.parentContext.SetVariable(name, value, context);
            }
        }

        /// <summary>
        /// Resolves through the innermost macro currently entered, so these calls need
        /// traversedMacros to be non-empty.
        /// </summary>
        public void SetPublicConnectionValue(Connection connection, object value)
        {
            Connection publicConn = traversedMacros.Peek().GetPublicConnection(connection);
            publicConn.SetValue(value, this);
        }

        public object GetPublicConnectionValue(Connection connection)
        {
            Connection publicConn = traversedMacros.Peek().GetPublicConnection(connection);
            return publicConn.GetValue(this);
        }

        public Sequence Sequence { get; private set; }

        public IScriptComponent GetScriptOwner()
        {
            return this.parentContext.GetScriptOwner();
        }

        public float DeltaTime
        {
            get { return this.parentContext.DeltaTime; }
        }

        public IEnumerable<SubStateMachineBlock> SubStateMachineBlocksStack
        {
            get { return this.parentContext.SubStateMachineBlocksStack; }
        }

        public override string ToString()
        {
            return this.parentContext.ToString();
        }

        public void scriptContext_EventTriggered(object sender, EventTriggeredEventArgs e)
        {
            this.parentContext.scriptContext_EventTriggered(sender, e);
        }

        private IScriptContext parentContext;

        private List<Connection> splits;
        private Stack<FlowBlock> flowBlockStack;
        private List<Connection> pendingSplits;
        private Dictionary<string, object> variables;
        private Stack<MacroBlock> traversedMacros = new Stack<MacroBlock>();

        /// <summary>
        /// Pairs a block with its iteration controller. Blocks implementing IFiberNodeController
        /// steer their own iteration, and others get a DefaultFiberNodeController over the given
        /// connection. The parent links form the chain that Run climbs.
        /// </summary>
        public class FiberNode
        {
            private FiberNode parent;

            public FiberNode(Connection connection)
            {
                Block = connection.Block;

                if (Block is IFiberNodeController)
                {
                    fiberNodeController = Block as IFiberNodeController;
                }
                else
                {
                    fiberNodeController = new DefaultFiberNodeController(connection);
                }
            }

            public void Init(FiberNode parent)
            {
                this.parent = parent;
                fiberNodeController.Reset();
            }

            public void MoveToNextConnection()
            {
                fiberNodeController.MoveNext();
            }

            public Connection GetCurrentConnection()
            {
                return fiberNodeController.GetCurrent();
            }

            public FiberNode Parent
            {
                get { return this.parent; }
            }

            public Block Block { get; private set; }

            private IFiberNodeController fiberNodeController;
        }

        public interface IFiberNodeController
        {
            void Reset();
            void MoveNext();
            Connection GetCurrent();
        }

        /// <summary>
        /// For an input connection the only candidate is that connection itself. For an output, the
        /// candidates are its links' targets in link order, so links to X and Y yield X, then Y,
        /// then null.
        /// </summary>
        public class DefaultFiberNodeController : IFiberNodeController
        {
            public DefaultFiberNodeController(Connection connection)
            {
                if (connection.IsInput)
                {
                    inputsList = new List<Connection>();
                    inputsList.Add(connection);
                }
                else
                {
                    List<Link> links = connection.LinksList;
                    inputsList = new List<Connection>(links.Count);

                    for (int i = 0; i < links.Count; i++)
                    {
                        inputsList.Add(links[i].Target);
                    }
                }

                index = -1;
            }

            /// <summary>
            /// Puts the cursor on the first candidate, so a newly initialised node is already
            /// positioned.
            /// </summary>
            public void Reset()
            {
                index = -1;
                this.MoveNext();
            }

            public void MoveNext()
            {
                this.index++;
            }

            /// <summary>
            /// Out-of-range indexes, including the -1 before Reset, return null rather than
            /// throwing.
            /// </summary>
            public Connection GetCurrent()
            {
                if (this.index < 0 || this.index >= this.inputsList.Count)
                {
                    return null;
                }

                return inputsList[this.index];
            }

            private int index;
            private List<Connection> inputsList;
        }

        private List<FiberNode> fiberNodes;
        private List<Connection> pendingConnections;
    }
}
