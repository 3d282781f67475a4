/*
 * Holds a graph of blocks joined by links and keeps its bookkeeping consistent as the graph is
 * edited. Event blocks are also kept in an entry-point list and macro blocks in MacroBlocks, and
 * each link is registered on both its source and target connection. AddBlock, RemoveBlock, AddLink
 * and RemoveLink subscribe to or unsubscribe from each item's Changed event and raise the matching
 * Added, PreRemoved and Removed events, with Changed after the Added and Removed ones. A
 * SequenceContext shared by file path is obtained at construction; OnStart adds a reference and
 * Dispose releases it together with sub-sequence contexts.
 */
namespace Ixtarex.Sequences
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Ixtarex.Sequences.Blocks;

    public class Sequence
    {
        /// <summary>
        /// Every block added, in insertion order; eventBlocks and MacroBlocks are subsets that
        /// AddBlock and RemoveBlock keep in step with it.
        /// </summary>
        readonly List<Block> blocks;
        readonly List<Block> eventBlocks;

        public static object GameInterface;

        /// <summary>
        /// Set by block_Changed to the last block that reported NeedsResize; nothing in this class
        /// clears it.
        /// </summary>
        public Block BlockToResize;

        public List<MacroBlock> MacroBlocks { get; private set; } = new List<MacroBlock>();

        /// <summary>
        /// Context comes from SequenceContext.CreateContext, so sequences built from the same file
        /// path share one context and its GlobalVariables.
        /// </summary>
        public Sequence(string filePath)
        {
            this.blocks = new List<Block>();
            this.eventBlocks = new List<Block>();
            this.DefaultDomain = "Script";

            this.DebugContext = null;
            this.Context = SequenceContext.CreateContext(filePath);
        }

        /// <summary>
        /// Releases one reference on the contexts of each SubStateMachineBlock's sub-sequence and
        /// on this sequence's own contexts. A SequenceContext clears its globals and leaves the
        /// shared dictionary when its count reaches exactly zero.
        /// </summary>
        public void Dispose()
        {
            var subBlocks = this.Blocks.OfType<SubStateMachineBlock>();
            foreach (var item in subBlocks)
            {
                item.SubSequence?.DebugContext?.RemoveRef();
                item.SubSequence?.Context?.RemoveRef();
            }

            this.DebugContext?.RemoveRef();
            this.Context?.RemoveRef();
        }

        /// <summary>
        /// Initialises every ScriptBlock in the sequence and those one level inside each macro
        /// block; script blocks in a macro nested inside another macro are not visited by these
        /// loops.
        /// </summary>
        public void Init(IScriptContext context)
        {
            var blocks = this.Blocks.OfType<ScriptBlock>();
            foreach (ScriptBlock item in blocks)
            {
                item.Init(context);
            }

            var macroBlocks = this.Blocks.OfType<MacroBlock>();
            foreach (MacroBlock macroBlock in macroBlocks)
            {
                var innerBlocks = macroBlock.Blocks.OfType<ScriptBlock>();
                foreach (ScriptBlock item in innerBlocks)
                {
                    item.Init(context);
                }
            }
        }

        public void OnStop(IScriptContext context)
        {
            foreach (Block b in this.Blocks)
            {
                b.OnStop(context);
            }
        }

        /// <summary>
        /// Adds the reference that Dispose later releases; SequenceContext cleans up only when its
        /// count returns to exactly zero.
        /// </summary>
        public void OnStart()
        {
            this.Context.AddRef();
        }

        /// <summary>
        /// Holds only EventBlocks, in the order left by AddBlock or by the last SortEventBlocks
        /// call.
        /// </summary>
        public IEnumerable<Block> EntryPoints
        {
            get
            {
                return this.eventBlocks;
            }
        }

        /// <summary>
        /// Adding a block that is already present changes nothing else. SerialHints are cleared
        /// before that check, though, so a repeated call still drops the block's id unless
        /// keepSerialHints is true.
        /// </summary>
        public void AddBlock(Block block, bool keepSerialHints = false)
        {
            if (!keepSerialHints)
                block.SerialHints = null;

            if (!this.blocks.Contains(block))
            {
                this.blocks.Add(block);
                block.Changed += this.block_Changed;
                if (block is EventBlock)
                {
                    this.eventBlocks.Add(block);
                }
                else if (block is MacroBlock castedMacro)
                {
                    MacroBlocks.Add(castedMacro);
                }
                this.OnBlockAdded(block);
            }
        }

        /// <summary>
        /// Does nothing for a block not in the sequence. Otherwise every link on its connections is
        /// removed first, so PreBlockRemoved subscribers see the block still listed but already
        /// unlinked.
        /// </summary>
        public void RemoveBlock(Block block)
        {
            if (this.blocks.Contains(block))
            {
                // ToArray takes the full set of links before the first RemoveLink detaches
                // anything from the block's connections.
                foreach (Link link in block.Connections.SelectMany(c => c.Links).ToArray())
                {
                    this.RemoveLink(link);
                }

                this.OnPreBlockRemoved(block);

                this.blocks.Remove(block);
                block.Changed -= this.block_Changed;

                if (block is EventBlock)
                {
                    this.eventBlocks.Remove(block);
                }
                else if (block is MacroBlock castedMacro)
                {
                    MacroBlocks.Remove(castedMacro);
                }

                this.OnBlockRemoved(block);
            }
        }

        public IEnumerable<Block> Blocks
        {
            get { return this.blocks; }
        }

        /// <summary>
        /// Each link is registered on both its source and target connection, so walking every
        /// connection meets it twice; Distinct keeps one copy. The result is recomputed on every
        /// call.
        /// </summary>
        public IEnumerable<Link> Links
        {
            get
            {
                return this.blocks.
                    SelectMany(n => n.Connections.SelectMany(c => c.Links)).
                    Distinct();
            }
        }

        public string DefaultDomain
        {
            get;
            set;
        }

        // Debug context, if it exists, is added by SequenceHost.CurrentSequenceExecuted property set handler
        public SequenceDebugContext DebugContext
        {
            get;
            private set;
        }

        // When there's no more pointer to Context (i.e. the block is no longer used in any sequence host), it must be destroyed
        internal SequenceContext Context
        {
            get;
            private set;
        }

        /// <summary>
        /// Registers the link on both ends and starts relaying its Changed event. Nothing here
        /// checks whether the link was added before.
        /// </summary>
        public void AddLink(Link link, bool keepSerialHints = false)
        {
            if (!keepSerialHints)
                link.SerialHints = null;

            link.Source.AddLink(link);
            link.Target.AddLink(link);

            link.Changed += this.link_Changed;

            this.OnLinkAdded(link);
        }

        /// <summary>
        /// PreLinkRemoved fires while the link is still attached to both connections; LinkRemoved
        /// fires after it is detached and unsubscribed.
        /// </summary>
        public void RemoveLink(Link link)
        {
            this.OnPreLinkRemoved(link);

            link.Source.RemoveLink(link);
            link.Target.RemoveLink(link);

            link.Changed -= this.link_Changed;

            this.OnLinkRemoved(link);
        }

        /// <summary>
        /// Moves a link to new endpoints without LinkAdded or LinkRemoved events. The old
        /// connections must be read from link.Source and link.Target before they are reassigned at
        /// the end. Setting Source and Target raises Link.Changed, which reaches LinkChanged
        /// through link_Changed for a link added here.
        /// </summary>
        public void ChangeLink(Link link, Connection source, Connection target)
        {
            link.Source.RemoveLink(link);
            link.Target.RemoveLink(link);

            source.AddLink(link);
            target.AddLink(link);

            link.Source = source;
            link.Target = target;
        }

        /// <summary>
        /// Sort order for entry points, with depth being the number of dots in the first StatesList
        /// entry. Exit events come before all others; exits sort deeper-first and the rest
        /// shallower-first. For example, exits on "A.B" (depth 1) and "A" (depth 0) give levelB -
        /// levelA = 0 - 1 = -1, so "A.B" sorts first. If either StatesList is empty, the pair
        /// compares equal.
        /// </summary>
        int CompareEvents(Block blockA, Block blockB)
        {
            EventBlock eventA = blockA as EventBlock;
            EventBlock eventB = blockB as EventBlock;

            // Both casts rely on eventBlocks holding only EventBlock instances, which AddBlock
            // guarantees.
            if (eventA.StatesList.Count > 0 && eventB.StatesList.Count > 0)
            {
                int levelA = eventA.StatesList[0].Count(s => s == '.');
                int levelB = eventB.StatesList[0].Count(s => s == '.');

                bool isEventAExit = eventA.Text == StateMachine.EXIT_STATE_TXT;
                bool isEventBExit = eventB.Text == StateMachine.EXIT_STATE_TXT;
                if (isEventAExit && isEventBExit)
                {
                    return levelB - levelA;
                }
                else if (isEventAExit == false && isEventBExit == false)
                {
                    return levelA - levelB;
                }
                else if (isEventAExit == false && isEventBExit == true)
                {
                    return 1;
                }
                else if (isEventAExit == true && isEventBExit == false)
                {
                    return -1;
                }
            }

            return 0;
        }

        public void SortEventBlocks()
        {
            eventBlocks.Sort(CompareEvents);
        }

        /// <summary>
        /// Inner connections have their LinksList emptied before the macro's links are added again
        /// through AddLink. Both blocks and links keep their SerialHints.
        /// </summary>
        public void PopulateFromMacroBlock(MacroBlock macroBlock)
        {
            foreach (var block in macroBlock.Blocks)
            {
                foreach (var connection in block.Connections)
                {
                    connection.LinksList.Clear();
                }

                this.AddBlock(block, true);
            }

            foreach (var link in macroBlock.Links)
            {
                this.AddLink(link, true);
            }
        }

        /// <summary>
        /// Iterates over a ToList snapshot because UpdateLinkEndPoint removes and re-adds links.
        /// Each link touching the macro is rebound to the macro's connection with the same Name;
        /// for a link with the macro at both ends, only the source is handled.
        /// </summary>
        public void UpdateLinksConnectedToMacro(Block macro)
        {
            foreach (var link in this.Links.ToList())
            {
                if (link.Source.Block == macro) //We need to recreate the link since the name has changed
                {
                    this.UpdateLinkEndPoint(link, LinkEndPoint.Source, connection => macro.Connections.FirstOrDefault(co => co.Name == connection.Name));
                }
                else if (link.Target.Block == macro)
                {
                    this.UpdateLinkEndPoint(link, LinkEndPoint.Target, connection => macro.Connections.FirstOrDefault(co => co.Name == connection.Name));
                }
            }
        }

        /// <summary>
        /// An endpoint is updated only when its connection is no longer in its own block's
        /// Connections. It is then replaced by that block's connection with the same Name.
        /// </summary>
        public void UpdateLinkIfNeeded(Link link)
        {
            if (!link.Source.Block.Connections.Contains(link.Source))
                this.UpdateLinkEndPoint(link, LinkEndPoint.Source, connection => connection.Block.Connections.FirstOrDefault(co => co.Name == connection.Name));

            if (!link.Target.Block.Connections.Contains(link.Target))
                this.UpdateLinkEndPoint(link, LinkEndPoint.Target, connection => connection.Block.Connections.FirstOrDefault(co => co.Name == connection.Name));
        }

        /// <summary>
        /// Removes the link with all its events, then reattaches it to the connection that
        /// MatchingFunction returns for the chosen end. If there is no match, the link stays
        /// removed. Re-adding clears SerialHints, so the link gets a new id the next time one is
        /// requested.
        /// </summary>
        private void UpdateLinkEndPoint(Link link, LinkEndPoint linkEndPoint, Func<Connection, Connection> MatchingFunction)
        {
            RemoveLink(link);

            var endPointConnection = linkEndPoint == LinkEndPoint.Source ? link.Source : link.Target;

            var match = MatchingFunction.Invoke(endPointConnection);
            if (match != null)
            {
                if (linkEndPoint == LinkEndPoint.Source)
                    link.Source = match;
                else
                    link.Target = match;

                AddLink(link, false);
            }
        }

        void link_Changed(object sender, EventArgs e)
        {
            this.OnLinkChanged((Link)sender);
            this.OnChanged();
        }

        /// <summary>
        /// A block that sets NeedsResize is recorded in BlockToResize and has its flag reset, so it
        /// is recorded again only after it sets the flag again.
        /// </summary>
        void block_Changed(object sender, EventArgs e)
        {
            Block block = (Block)sender;
            if (block.NeedsResize)
            {
                this.BlockToResize = block;
                block.NeedsResize = false;
            }

            this.OnBlockChanged(block);
            this.OnChanged();
        }

        public event BlockEventHandler BlockAdded;
        public event BlockEventHandler BlockChanged;
        public event BlockEventHandler PreBlockRemoved;
        public event BlockEventHandler BlockRemoved;

        public event LinkEventHandler LinkAdded;
        public event LinkEventHandler LinkChanged;
        public event LinkEventHandler PreLinkRemoved;
        public event LinkEventHandler LinkRemoved;

        public event EventHandler Changed;

        protected void OnBlockAdded(Block block)
        {
            if (this.BlockAdded != null)
                this.BlockAdded(this, new BlockEventArgs(block));
            this.OnChanged();
        }

        protected void OnBlockChanged(Block block)
        {
            if (this.BlockChanged != null)
                this.BlockChanged(this, new BlockEventArgs(block));
            this.OnChanged();
        }

        /// <summary>
        /// The Pre events raise no Changed; the handler that runs after the removal does.
        /// </summary>
        protected void OnPreBlockRemoved(Block block)
        {
            if (this.PreBlockRemoved != null)
                this.PreBlockRemoved(this, new BlockEventArgs(block));
        }

        protected void OnBlockRemoved(Block block)
        {
            if (this.BlockRemoved != null)
                this.BlockRemoved(this, new BlockEventArgs(block));
            this.OnChanged();
        }

        protected void OnLinkAdded(Link link)
        {
            if (this.LinkAdded != null)
                this.LinkAdded(this, new LinkEventArgs(link));
            this.OnChanged();
        }

        protected void OnLinkChanged(Link link)
        {
            if (this.LinkChanged != null)
                this.LinkChanged(this, new LinkEventArgs(link));
            this.OnChanged();
        }

        protected void OnPreLinkRemoved(Link link)
        {
            if (this.PreLinkRemoved != null)
                this.PreLinkRemoved(this, new LinkEventArgs(link));
        }

        protected void OnLinkRemoved(Link link)
        {
            if (this.LinkRemoved != null)
                this.LinkRemoved(this, new LinkEventArgs(link));
            this.OnChanged();
        }

        protected void OnChanged()
        {
            if (this.Changed != null)
                this.Changed(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only a StateBlock that has a State and an unconnected output can have a master. The
        /// master is another StateBlock with the same Text whose output is connected; the first one
        /// in insertion order wins.
        /// </summary>
        public StateBlock GetMasterStateBlock(StateBlock block)
        {
            if (string.IsNullOrEmpty(block.State))
                return null;

            if (block.OutConnection.Connected)
                return null;

            return this.Blocks.OfType<StateBlock>().FirstOrDefault(b => b != block && b.Text == block.Text && b.OutConnection.Connected);
        }

        public StateBlock GetEntryStateBlock()
        {
            // Matches State exactly against "Entry" and returns null when no block has it.
            return this.Blocks.OfType<StateBlock>().FirstOrDefault(b => b.State == "Entry");
        }
        public SequenceFragment GetGlobalFragment()
        {
            // Passes the live block list itself together with a fresh Links enumeration.
            return new SequenceFragment(blocks, Links);
        }

        /// <summary>
        /// Ids are created on first request and then kept until AddBlock or AddLink clears
        /// SerialHints.
        /// </summary>
        public string GetOrCreateBlockId(Block block)
        {
            if (block.SerialHints == null)
            {
                block.SerialHints = new SerialHints(GenerateUniqueBlockId());
            }
            return block.SerialHints.Id;
        }

        public string GetOrCreateLinkId(Link link)
        {
            if (link.SerialHints == null)
            {
                link.SerialHints = new SerialHints(GenerateUniqueLinkId());
            }

            return link.SerialHints.Id;
        }
        /// <summary>
        /// A connection id is its block's id followed by the connection Name: block id "m.2" and
        /// connection "Out" give "m.2.Out". Asking for it may assign the block an id.
        /// </summary>
        public string GetOrCreateConnectionId(Connection connection)
        {
            if (connection.Block.SerialHints == null)
            {
                connection.Block.SerialHints = new SerialHints(GenerateUniqueBlockId());
            }

            return string.Format("{0}.{1}", connection.Block.SerialHints.Id, connection.Name);
        }

        /// <summary>
        /// Counts up from 0 and returns the first "machine.N" that no block in this sequence or
        /// inside its macro blocks uses. With ".0" and ".1" taken, the result ends in ".2".
        /// </summary>
        public string GenerateUniqueBlockId()
        {
            var machine = GetShortMachineName();
            var id = 0;
            while (ContainsBlockId(machine, id))
            {
                id++;
            }
            return machine + "." + id;
        }

        public string GenerateUniqueLinkId()
        {
            var machine = GetShortMachineName();
            var id = 0;
            while (ContainsLinkId(machine, id))
            {
                id++;
            }

            return machine + "." + id;
        }

        /// <summary>
        /// As shown, this throws SequenceException, so both id generators above end in that
        /// exception.
        /// </summary>
        private static string GetShortMachineName()
        {
            throw new SequenceException("GetShortMachineName should not be called when not in EDITOR mode.");
        }

        bool ContainsBlockId(string machine, int id)
        {
            // Checks the sequence's own blocks and the inner blocks of each macro; the null check
            // covers a macro whose Blocks is null.
            return CheckBlocksIds(Blocks) || MacroBlocks.Any(macro => CheckBlocksIds(macro.Blocks));

            bool CheckBlocksIds(IEnumerable<Block> c)
            {
                return c != null && c.Any(block => block.SerialHints != null && block.SerialHints.Id == machine + "." + id);
            }
        }

        bool ContainsLinkId(string machine, int id)
        {
            return CheckLinksIds(Links) || MacroBlocks.Any(macro => CheckLinksIds(macro.Links));

            bool CheckLinksIds(IEnumerable<Link> c)
            {
                return c.Any(link => link.SerialHints != null && link.SerialHints.Id == machine + "." + id);
            }
        }

        /// <summary>
        /// Selects which end of a link UpdateLinkEndPoint rewires.
        /// </summary>
        private enum LinkEndPoint
        {
            Source,
            Target,
        }
    }
}
