/*
 * Reads sequence XML from a file, string, stream or parsed document and builds a Sequence from it.
 * Blocks under Blocks are built through a BlockTemplate, and then links are resolved through a map
 * from each block's serial id to the block and added in priority order. A loader instance holds
 * the sequence being built and that id map, so blocks must be loaded before links. When conversion
 * is on, a recursive walk from the entry state rewrites the state graph into event, condition and
 * change-state blocks, and sub-state-machine files are loaded with prefixed state names. Macro
 * documents with a MacroSequence root fill a MacroBlock's blocks, links and public connections
 * instead.
 */
namespace Ixtarex.Sequences
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Xml;
    using System.Xml.Linq;

    using Ixtarex.Util;
    using Ixtarex.Logs;

    using Ixtarex.Sequences.Blocks;

    public class SequenceLoader
    {
#region Static

        /// <summary>
        /// Shared by every load; when FromFile is given a manager it replaces this one, and the
        /// replacement stays in place for later calls, including CreateSubStateMachineBlocks.
        /// </summary>
        private static ISequenceFileManager sequenceFileManager = null;
        public static ISequenceFileManager SequenceFileManager
        {
            get
            {
                // Created on first read only when no manager has been supplied through FromFile.
                if (sequenceFileManager == null)
                {
                    sequenceFileManager = new SequenceFileManager();
                }

                return sequenceFileManager;
            }
        }

        /// <summary>
        /// Class name given as SenderClassName to every generated event block and as ClassName to
        /// the State property block in the sub-state exit check.
        /// </summary>
        public static string SEQUENCE_COMPONENT_TXT = "Ixtarex.Engine.SequenceComponent";
        public static string STATE_MACHINE_LAYER_TXT = "_GeneratedStateMachine";
        public static string SUB_STATE_MACHINE_GENERATED_SUFFIX = "_Generated";

#endregion

#region Members

        /// <summary>
        /// Maps serial id strings to blocks; the private FromXml replaces it with a map of the
        /// blocks it has just loaded before any link is read.
        /// </summary>
        Dictionary<string, Block> blockIds;
        /// <summary>
        /// The sequence under construction; InitBlock hands it to macro blocks, and the
        /// comparable-id helpers ask it to assign ids.
        /// </summary>
        Sequence sequence;
        private List<ConstantBlock> constantBlocksList;
        /// <summary>
        /// Event blocks generated during conversion; a state name already in one of their
        /// StatesList entries is not converted again.
        /// </summary>
        private List<EventBlock> eventBlocksList;
        /// <summary>
        /// States already visited by ConvertStateToSequence; checking it before recursing stops the
        /// walk on cycles in the state graph.
        /// </summary>
        private List<StateBlock> addedNodesList;

#endregion

#region Properties

        public bool LoadBlockSerialHints
        {
            get;
            private set;
        }

        public bool LoadLinkSerialHints
        {
            get;
            private set;
        }

        public bool LoadStyles
        {
            get;
            private set;
        }

        public bool ConvertStateMachineToSequence
        {
            get;
            private set;
        }

        public string FilePath
        {
            get;
            private set;
        }

#endregion

#region Constructor

        /// <summary>
        /// Sets the current thread's culture to invariant, which affects all later parsing and
        /// formatting on that thread and not only this loader.
        /// </summary>
        SequenceLoader()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            blockIds = new Dictionary<string, Block>();

            LoadLinkSerialHints = false;
            LoadStyles = false;
            ConvertStateMachineToSequence = false;
            FilePath = "";
        }

        /// <summary>
        /// Used by every load path in this file; the path becomes FilePath, which serves as the
        /// sequence's file path and as the base directory for sub-state-machine files.
        /// </summary>
        SequenceLoader(bool loadBlockSerialHints, bool loadLinkSerialHints = false, bool loadStyles = false, bool convertStateMachineToSequence = false, string path = "")
        {
            LoadBlockSerialHints = loadBlockSerialHints;
            LoadLinkSerialHints = loadLinkSerialHints;
            LoadStyles = loadStyles;
            ConvertStateMachineToSequence = convertStateMachineToSequence;
            FilePath = path;
        }

#endregion

#region Load Methods

        /// <summary>
        /// The path is made absolute so that the directory taken from FilePath during conversion is
        /// well defined. A manager passed here replaces the static one for all later calls, and the
        /// stream is disposed once FromStream has returned.
        /// </summary>
        public static Sequence FromFile(string path, IScriptContext context, bool loadBlockSerialHints, bool loadLinkSerialHints = false, bool loadStyles = false, bool convertStateMachineToSequence = false, ISequenceFileManager fileManager = null)
        {
            path = Path.GetFullPath(path);
            if (fileManager != null)
            {
                sequenceFileManager = fileManager;
            }
            using (Stream stream = SequenceFileManager.GetFileStreamRead(path))
            {
                return FromStream(stream, context, loadBlockSerialHints, loadLinkSerialHints, loadStyles, convertStateMachineToSequence, path);
            }
        }

        public static Sequence FromString(string text, IScriptContext context, bool loadBlockSerialHints = false, bool loadLinkSerialHints = false, bool loadStyles = false, bool convertStateMachineToSequence = false)
        {
            // When the text begins with that three-character prefix, the prefix is cut off so that
            // the parsed text starts at its first markup character.
            if(text.StartsWith("ï»¿"))
            {
                text = text.Substring(3, text.Length - 3);
            }
            // The text is re-encoded as UTF-8 into a memory stream that is rewound to position
            // zero, so the reader starts at the first byte.
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            MemoryStream memoryStream = new MemoryStream();
            memoryStream.Write(bytes, 0, bytes.Length);
            memoryStream.Seek(0, SeekOrigin.Begin);

            return FromStream(memoryStream, context, loadBlockSerialHints, loadLinkSerialHints, loadStyles, convertStateMachineToSequence);
        }

        public static Sequence FromStream(Stream stream, IScriptContext context, bool loadBlockSerialHints, bool loadLinkSerialHints = false, bool loadStyles = false, bool convertStateMachineToSequence = false, string path = "")
        {
            // Both hint flags are set to true here whatever the caller passed, so every load
            // through FromStream, FromFile or FromString keeps the block and link ids from the
            // XML.
            loadLinkSerialHints = true;
            loadBlockSerialHints = true;
            using (XmlReader xmlReader = XmlReader.Create(stream))
            {
                XDocument document = null;
                try
                {
                    // Parse failures are rethrown as SequenceException, with the XmlException as
                    // inner exception; other exception types pass through unchanged.
                    document = XDocument.Load(xmlReader, LoadOptions.None);
                }
                catch (XmlException exception)
                {
                    throw new SequenceException("xml parsing error", exception);
                }

                return FromXml(document, context, loadBlockSerialHints, loadLinkSerialHints, loadStyles, convertStateMachineToSequence, path);
            }
        }

        /// <summary>
        /// A fresh loader is made for each call, so the id map and the sequence field never carry
        /// over between loads; an empty parentState marks a top-level load.
        /// </summary>
        public static Sequence FromXml(XDocument document, IScriptContext context, bool loadBlockSerialHints, bool loadLinkSerialHints = false, bool loadStyles = false, bool convertStateMachineToSequence = false, string path = "", IScriptComponent scriptComponent = null)
        {
            SequenceLoader loader = new SequenceLoader(loadBlockSerialHints, loadLinkSerialHints, loadStyles, convertStateMachineToSequence, path);
            return loader.FromXml(document, context, "", loadBlockSerialHints, loadLinkSerialHints, loadStyles, scriptComponent);
        }

        /// <summary>
        /// Steps run in a fixed order: blocks, links, optional state-machine conversion, event
        /// sorting for top-level loads only, and finally PostLoad on every block. Links need their
        /// blocks in place because they are resolved by id, and PostLoad runs last so that it also
        /// reaches blocks added by the conversion. A missing Sequence, Blocks or Links element
        /// throws SequenceException, while DefaultDomain is optional.
        /// </summary>
        Sequence FromXml(XDocument document, IScriptContext context, string parentState = "", bool loadBlockSerialHints = false, bool loadLinkSerialHints = false, bool loadStyles = false, IScriptComponent scriptComponent = null)
        {
            sequence = new Sequence(FilePath);

            XElement sequenceElement = document.Element("Sequence");
            if (sequenceElement == null)
            {
                throw new SequenceException("Missing 'Sequence' element");
            }

            XAttribute domainAttr = sequenceElement.Attribute("DefaultDomain");
            if (domainAttr != null)
            {
                sequence.DefaultDomain = domainAttr.Value;
            }

            XElement blocksElement = sequenceElement.Element("Blocks");
            if (blocksElement == null)
            {
                throw new SequenceException("Missing 'Blocks' element");
            }

            // load blocks in their original order
            foreach (XElement blockElement in blocksElement.Elements())
            {
                // LoadBlock returns null for info blocks when styles are off, and those are simply
                // left out; any other failure throws and aborts the whole load.
                Block block = LoadBlock(blockElement, context, loadStyles, scriptComponent);
                if (block != null)
                {
                    sequence.AddBlock(block, loadBlockSerialHints);
                }
            }

            // load links in their priority order
            XElement linksElement = sequenceElement.Element("Links");
            if (linksElement == null)
            {
                throw new SequenceException("Missing 'Links' element");
            }

            IEnumerable<XElement> linkElements = linksElement.Elements("Link");

            // The map is built from the sequence's blocks rather than from the XML, leaving out
            // error blocks; two blocks with the same id make Dictionary.Add throw.
            blockIds = GetBlockIds(sequence.Blocks);
            // Links whose source or target cannot be resolved come back as null and are dropped.
            // OrderBy is stable, so links with equal priority keep their document order:
            // priorities 2, 0, 2 give the second link, then the first, then the third.
            foreach (Link link in linkElements.Select(e => LoadLink(e, blockIds)).Where(l => l != null).OrderBy(l => l.Priority))
            {
                sequence.AddLink(link, loadLinkSerialHints);
            }

            // This reads the flag stored by the constructor, not a method argument.
            if (ConvertStateMachineToSequence)
            {
                // The conversion lists are recreated for each load, so visited states and
                // generated events from earlier loads don't carry over.
                addedNodesList = new List<StateBlock>();
                eventBlocksList = new List<EventBlock>();
                constantBlocksList = new List<ConstantBlock>();

                // Without an entry state nothing is converted, and the loaded blocks are left as
                // they are.
                StateBlock entryState = sequence.GetEntryStateBlock();
                if (entryState != null)
                {

                    ConvertStateToSequence(sequence, entryState, context, parentState);
                }
            }

            // Nested loads from CreateSubStateMachineBlocks pass a state prefix here, so only the
            // outermost sequence has its event blocks sorted.
            if (parentState == "")
            {
                sequence.SortEventBlocks();
            }

            foreach (Block block in sequence.Blocks)
            {
                block.PostLoad();
            }

            return sequence;
        }

        /// <summary>
        /// Replaces the Blocks and Links lists of the given macro block and then adds its public
        /// connections, which need Blocks to be set first because they look up their original
        /// blocks there. The same instance that was passed in is returned.
        /// </summary>
        public static Sequences.Blocks.MacroBlock GetMacroElementsFromFile(XDocument document, Sequences.Blocks.MacroBlock macroBlock)
        {
            bool loadBlockSerialHints = true;
            bool loadLinkSerialHints = false;
            bool loadStyles = false;
            bool convertStateMachineToSequence = false;
            string path = "";
            // Block hints are on, so each block gets the Id from its element, which link
            // resolution and the public connection lookup both depend on.
            SequenceLoader loader = new SequenceLoader(loadBlockSerialHints, loadLinkSerialHints, loadStyles, convertStateMachineToSequence, path);
            loader.GetMacroElementsFromXML(document, out List<Block> blocksInMacro, out List<Link> linksInMacro, out List<XElement> publicConnections);

            macroBlock.Blocks = blocksInMacro;
            macroBlock.Links = linksInMacro;

            LoadPublicConnectionsInMacro(macroBlock, publicConnections);

            return macroBlock;
        }

        private static void LoadPublicConnectionsInMacro(Sequences.Blocks.MacroBlock macroBlock, List<XElement> publicConnections)
        {
            foreach (XElement element in publicConnections)
            {   
                (Connection publicConnection, Connection originalConnection) = CreatePublicConnection(macroBlock, element);
                macroBlock.AddPublicConnection(publicConnection, originalConnection);
            }
        }

        /// <summary>
        /// Reads the Name, Type, OriginalBlockId and OriginalName attributes; a missing attribute
        /// causes a NullReferenceException when its Value is read. Type goes through Enum.Parse, so
        /// a name that isn't a ConnectionType member throws. When the original block has no
        /// connection with that name, a new Connection is made for it. The pair returned is the new
        /// connection on the macro block and the original connection.
        /// </summary>
        private static (Connection publicConnection, Connection originalConnection) CreatePublicConnection(Sequences.Blocks.MacroBlock macroBlock, XElement connectionElement)
        {
            string publicName = connectionElement.Attribute("Name").Value;
            ConnectionType connectionType = (ConnectionType)Enum.Parse(typeof(ConnectionType), connectionElement.Attribute("Type").Value);
            string originalBlockId = connectionElement.Attribute("OriginalBlockId").Value;
            string originalName = connectionElement.Attribute("OriginalName").Value;
            Block originalBlock = macroBlock.Blocks.Find(block => block.SerialHints.Id == originalBlockId);
            Connection originalConnection = originalBlock.ConnectionsList.Find(co => co.Name == originalName);
            
            if (originalConnection == null)
            {
                originalConnection = new Connection(originalName, originalBlock, connectionType);
            }

            return (new Connection(publicName, macroBlock, connectionType), originalConnection);
        }

        /// <summary>
        /// The document must have a MacroSequence root with Blocks, PublicConnections and Links
        /// children, since each one is dereferenced directly. Blocks are read first because links
        /// are resolved through their ids.
        /// </summary>
        void GetMacroElementsFromXML(XDocument document, out List<Block> blocksInMacro, out List<Link> linksInMacro, out List<XElement> publicConnections)
        {
            XElement sequenceElement = document.Element("MacroSequence");    
            blocksInMacro = GetBlocksInMacroFromXml(sequenceElement);
            publicConnections = GetMacroPublicConnectionsFromXml(document.Element("MacroSequence"));

            var linkElements = sequenceElement.Element("Links").Elements("Link").ToList();
            var blockIds = GetBlockIds(blocksInMacro);
            linksInMacro = GetLinksInMacroFromXml(linkElements, blocksInMacro, blockIds);
        }

        List<Block> GetBlocksInMacroFromXml(XElement blockElement)
        {
            IEnumerable<XElement> blocksElements = blockElement.Element("Blocks").Elements();
            List<Block> blocksInMacro = new List<Block>();

            foreach (XElement element in blocksElements)
            {
                // No context is passed, so script blocks only receive Init() and not
                // Init(context). No script component is passed either, so nested macros are loaded
                // through the game interface.
                var block = LoadBlock(element, null, this.LoadStyles);
                if (block != null)
                {
                    blocksInMacro.Add(block);
                }
            }

            return blocksInMacro;
        }

        /// <summary>
        /// Copies the Connection elements found under PublicConnections into a new list, keeping
        /// their document order.
        /// </summary>
        List<XElement> GetMacroPublicConnectionsFromXml(XElement sequenceElement)
        {
            List<XElement> publicConnections = new List<XElement>();
            IEnumerable<XElement> connectionsElements = sequenceElement.Element("PublicConnections").Elements("Connection");
            foreach (XElement element in connectionsElements)
            {
                publicConnections.Add(element);
            }

            return publicConnections;
        }

        /// <summary>
        /// Links are sorted by priority in the same way FromXml does it. Each link's serial hints
        /// are cleared, and the link is registered on its source and its target connection only
        /// when the block on that end is in the macro's block list.
        /// </summary>
        List<Link> GetLinksInMacroFromXml(List<XElement> linkElements, List<Block> blocksInMacro, Dictionary<string, Block> blockIds)
        {
            var orderedLinks = linkElements.Select(e => LoadLink(e, blockIds)).Where(l => l != null).OrderBy(l => l.Priority).ToList();
            foreach (Link link in orderedLinks)
            {
                link.SerialHints = null;

                if (blocksInMacro.Contains(link.Source.Block))
                {
                    link.Source.AddLink(link);
                }

                if (blocksInMacro.Contains(link.Target.Block))
                {
                    link.Target.AddLink(link);
                }
            }

            return orderedLinks;
        }

        /// <summary>
        /// Sets all four load flags to true through out parameters.
        /// </summary>
        static void ForceSequenceParametersBeforeLoad(out bool loadStyles, out bool convertStateMachineToSequence, out bool loadLinkSerialHints,out bool loadBlockSerialHints)
        {
            loadStyles = true;
            convertStateMachineToSequence = true;
            loadLinkSerialHints = true;
            loadBlockSerialHints = true;
        }

#endregion

#region Load Style

        private void CreateDefaultBlockStyle(Block block, bool setStateMachineLayer = true)
        {
        }

        private void CreateDefaultLinkStyle(Link link)
        {
        }

#endregion

#region State to Sequence

        /// <summary>
        /// Loads a sub-state-machine file as a fragment to splice into its parent. The file is
        /// loaded with conversion on and every state name is prefixed. The file's own start event
        /// is removed together with the block it leads to, and links left dangling are dropped.
        /// Example: parentState "A", state "B" and a file state "Idle" give "A.B.Idle".
        /// </summary>
        public static SequenceFragment CreateSubStateMachineBlocks(SubStateMachineBlock state, string filePath, bool loadStyles, IScriptContext context, string parentState = "")
        {
            using (Stream stream = SequenceFileManager.GetFileStreamRead(filePath))
            {
                using (XmlReader xmlReader = XmlReader.Create(stream))
                {
                    string statePrefix = state.State;
                    
                    if (parentState != "")
                    {
                        statePrefix = parentState + "." + statePrefix;
                    }

                    // Hints are off and conversion is on; FilePath is set to the sub-file so that
                    // its own sub-state machines resolve relative to it.
                    SequenceLoader loader = new SequenceLoader(false, false, loadStyles, true, filePath);
                    XDocument document = XDocument.Load(xmlReader, LoadOptions.None);
                    // Passing the prefix as parentState also skips the event sorting that only the
                    // outermost load performs.
                    Sequence sequence = loader.FromXml(document, context, statePrefix, loadStyles);

                    foreach (EventBlock eventBlock in sequence.Blocks.OfType<EventBlock>())
                    {
                        if (eventBlock.StatesList.Count > 0)
                        {
                            // Example: StatesList [Idle, Run] with prefix "A.B" becomes
                            // "A.B.Idle,A.B.Run"; events that have no states are left unchanged.
                            eventBlock.States = String.Join(",", eventBlock.StatesList.Select(name => statePrefix + "." + name).ToArray());
                        }
                    }

                    foreach (ChangeStateBlock changeStateBlock in sequence.Blocks.OfType<ChangeStateBlock>())
                    {
                        // Change-state blocks with an empty target state keep the empty name.
                        if (changeStateBlock.State != "")
                        {
                            changeStateBlock.State = statePrefix + "." + changeStateBlock.State;
                        }
                    }

                    foreach (StateBlock stateBlock in sequence.Blocks.OfType<StateBlock>())
                    {
                        if (stateBlock.State != "")
                        {
                            stateBlock.State = statePrefix + "." + stateBlock.State;
                        }
                    }

                    // The event whose Text is SequenceStart is removed, together with the target
                    // of its first outgoing link, so the fragment has no start of its own; First
                    // throws if that event has no link.
                    EventBlock entryEventBlock = sequence.Blocks.OfType<EventBlock>().FirstOrDefault(b => b.Text == "SequenceStart");
                    if (entryEventBlock != null)
                    {
                        sequence.RemoveBlock(entryEventBlock.OutConnection.Links.First().Target.Block);
                        sequence.RemoveBlock(entryEventBlock);
                    }

                    SequenceFragment newFragment = sequence.GetGlobalFragment();
                    newFragment.RemoveDanglingLinks();

                    return newFragment;
                }
            }
        }

        /// <summary>
        /// Each state becomes a PostEnterState event (SequenceStart for "Entry"), and a chain is
        /// built for each outgoing link. A link with text becomes an expression and If block whose
        /// True output changes state and whose False output feeds the next link. An untexted link
        /// from a sub-state machine tests State == Exit, and any other link changes state directly.
        /// Unvisited target states are then converted recursively, sharing the conversion lists.
        /// </summary>
        void ConvertStateToSequence(Sequence sequence, StateBlock state, IScriptContext context, string parentState = "")
        {
            // The state is marked visited before any work, so a link leading back to it doesn't
            // recurse again.
            addedNodesList.Add(state);

            string stateName = state.State;

            if (state is SubStateMachineBlock && state != null)
            {
                SubStateMachineBlock subSM = state as SubStateMachineBlock;

                if (!String.IsNullOrEmpty(subSM.SubStateMachine))
                {
                    // The sub-state-machine file is resolved relative to the directory of FilePath
                    // and loaded with conversion forced on, using this loader's hint and style
                    // flags.
                    Sequence s = SequenceLoader.FromFile(Path.Combine(Path.GetDirectoryName(FilePath), subSM.SubStateMachine), context, LoadBlockSerialHints, LoadLinkSerialHints, LoadStyles, true);
                    subSM.SetSubSequence(s);
                }
            }

            //second state with the same name
            StateBlock masterState = sequence.GetMasterStateBlock(state);
            if (masterState != null)
            {
                state = masterState;
            }

            //if event with current state as argument already exists
            if (eventBlocksList.FirstOrDefault(e => e.StatesList.Count > 0 && e.StatesList.Contains(stateName)) != null)
            {
                return;
            }

            //State
            EventBlock enterStateEventBlock = new EventBlock();
            CreateDefaultBlockStyle(enterStateEventBlock);
            
            enterStateEventBlock.SenderClassName = SEQUENCE_COMPONENT_TXT;
            if (stateName == "Entry")
            {
                enterStateEventBlock.EventName = "SequenceStart";
            }
            else
            {
                enterStateEventBlock.EventName = "PostEnterState";
                enterStateEventBlock.StatesList.Add(stateName);
            }

            // Every generated block gets Init() followed by Init(context), in that order.
            enterStateEventBlock.Init();
            enterStateEventBlock.Init(context);

            // The enter event is added to the sequence only when a first outgoing link exists, so
            // a state without outgoing links adds no blocks at all.
            bool eventBlockExported = false;
            // Where the next link's chain attaches: it starts at the enter event's output and
            // moves to each If block's False output.
            Connection previousConnection = enterStateEventBlock.OutConnection;

            // update event
            EventBlock updateStateEventBlock = new EventBlock();
            CreateDefaultBlockStyle(updateStateEventBlock);
            
            updateStateEventBlock.SenderClassName = SEQUENCE_COMPONENT_TXT;
            updateStateEventBlock.EventName = "UpdateState";
            updateStateEventBlock.StatesList.Add(stateName);

            updateStateEventBlock.Init();
            updateStateEventBlock.Init(context);

            bool updateEventBlockExported = false;

            // the outgoing links are in blocks
            foreach (Link link in state.OutConnection.Links)
            {
                if (!eventBlockExported)
                {
                    eventBlockExported = true;
                    sequence.AddBlock(enterStateEventBlock, false);
                    eventBlocksList.Add(enterStateEventBlock);
                }

                Link currentLink;

                // Every link target is cast to StateBlock, so a link to any other kind of block
                // throws InvalidCastException.
                string stateToChange = ((StateBlock)link.Target.Block).State;
                ChangeStateBlock changeStateBlock = new ChangeStateBlock();
                CreateDefaultBlockStyle(changeStateBlock);
                
                changeStateBlock.State = stateToChange;
                changeStateBlock.Init();
                changeStateBlock.Init(context);
                sequence.AddBlock(changeStateBlock, false);

                // A link's text is taken as the condition expression guarding that transition.
                if (!String.IsNullOrEmpty(link.Text))
                {
                    ExpressionBlock condition;

                    condition = new ExpressionBlock();
                    CreateDefaultBlockStyle(condition);
                    
                    condition.ExpressionString = link.Text;
                    condition.Init();
                    condition.Init(context);

                    sequence.AddBlock(condition, false);

                    foreach (Connection parameter in condition.GetParameterConnections())
                    {
                        Connection sourceConnection;
                        // A name without ':' becomes a variable. Otherwise the last part is the
                        // property, the one before it the class and the one before that the
                        // instance. Example: "Player:Health" gives class Player and property
                        // Health, and "hero:Player:Health" also sets instance hero.
                        string[] parts = parameter.Name.Split(':');
                        if (parts.Length == 1)
                        {
                            VariableBlock variableBlock = new VariableBlock();
                            CreateDefaultBlockStyle(variableBlock);
                            variableBlock.VariableName = parameter.Name;
                            variableBlock.Init();
                            variableBlock.Init(context);

                            sequence.AddBlock(variableBlock, false);
                            sourceConnection = variableBlock.ConnectionGet;
                        }
                        else
                        {
                            PropertyBlock propertyBlock = new PropertyBlock();
                            CreateDefaultBlockStyle(propertyBlock);
                            propertyBlock.PropertyName = parts[parts.Length - 1];
                            if (parts.Length > 1)
                            {
                                propertyBlock.ClassName = parts[parts.Length - 2];
                            }
                            if (parts.Length > 2)
                            {
                                propertyBlock.InstanceName = parts[parts.Length - 3];
                            }
                            propertyBlock.Init();
                            propertyBlock.Init(context);

                            sequence.AddBlock(propertyBlock, false);

                            // The parameter is renamed to the bare property name, so
                            // "Player:Health" becomes "Health" inside the expression.
                            condition.RenameParam(parameter.Name, propertyBlock.PropertyName.Value);
                            sourceConnection = propertyBlock.GetConnection;
                        }

                        currentLink = new Link(sourceConnection, parameter);
                        CreateDefaultLinkStyle(currentLink);
                        sequence.AddLink(currentLink, false);
                    }

                    ScriptBlock conditionSwitch = (ScriptBlock)BlockFactory.FromType(typeof(IfBlock)).CreateBlock();
                    CreateDefaultBlockStyle(conditionSwitch);
                    
                    conditionSwitch.Init();
                    conditionSwitch.Init(context);
                    sequence.AddBlock(conditionSwitch, false);

                    // an update event to test for the condition need to be added only once, so we reuse it in any following states
                    if (!updateEventBlockExported)
                    {
                        updateEventBlockExported = true;
                        sequence.AddBlock(updateStateEventBlock, false);
                        eventBlocksList.Add(updateStateEventBlock);

                        currentLink = new Link(updateStateEventBlock.OutConnection, condition.InConnection);
                        CreateDefaultLinkStyle(currentLink);
                        sequence.AddLink(currentLink, false);
                    }

                    // link from state to condition
                    currentLink = new Link(previousConnection, condition.InConnection);
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    currentLink = new Link(condition.OutConnection, conditionSwitch.GetConnection("In"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);
                    currentLink = new Link(condition.ResultConnection, conditionSwitch.GetConnection("Bool"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    // link from condition to state change
                    currentLink = new Link(conditionSwitch.GetConnection("True"), changeStateBlock.InConnection);
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    // further links starting from this state will continue from the "False" result
                    previousConnection = conditionSwitch.GetConnection("False");
                }
                else if (state is SubStateMachineBlock)
                {
                    // sub-states need to handle the "Exit" event which returns them in their parent state, and stops the execution in the further links

                    ExpressionBlock condition = new ExpressionBlock();
                    CreateDefaultBlockStyle(condition);
                    condition.ExpressionString = "State == Exit";

                    condition.Init();
                    condition.Init(context);

                    sequence.AddBlock(condition, false);

                    ConstantBlock constant = new ConstantBlock();
                    constant.ConstantValue = "Exit";
                    CreateDefaultBlockStyle(constant);
                    constant.Init();
                    constant.Init(context);
                    sequence.AddBlock(constant, false);

                    // The constant feeds the expression's Exit parameter and the property block
                    // feeds its State parameter.
                    currentLink = new Link(constant.GetConnection("get"), condition.FindParameter("Exit"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    PropertyBlock property = new PropertyBlock();
                    CreateDefaultBlockStyle(property);
                    property.PropertyName = "State";
                    property.ClassName = SEQUENCE_COMPONENT_TXT;
                    property.Init();
                    property.Init(context);

                    sequence.AddBlock(property, false);

                    currentLink = new Link(property.GetConnection, condition.FindParameter("State"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    ScriptBlock conditionSwitch = (ScriptBlock)BlockFactory.FromType(typeof(IfBlock)).CreateBlock();
                    CreateDefaultBlockStyle(conditionSwitch);
                    
                    conditionSwitch.Init();
                    conditionSwitch.Init(context);
                    sequence.AddBlock(conditionSwitch, false);

                    // link from state to condition
                    currentLink = new Link(enterStateEventBlock.OutConnection, condition.InConnection);
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    currentLink = new Link(condition.OutConnection, conditionSwitch.GetConnection("In"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);
                    currentLink = new Link(condition.ResultConnection, conditionSwitch.GetConnection("Bool"));
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);

                    // link from condition to state change
                    currentLink = new Link(conditionSwitch.GetConnection("True"), changeStateBlock.InConnection);
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);
                }
                else
                {
                    // link from state to state change
                    currentLink = new Link(previousConnection, changeStateBlock.InConnection);
                    CreateDefaultLinkStyle(currentLink);
                    sequence.AddLink(currentLink, false);
                }

                // continue recursive creation from the next state
                if (!addedNodesList.Contains((StateBlock)link.Target.Block))
                {
                    ConvertStateToSequence(sequence, (StateBlock)link.Target.Block, context);
                }
            }
        }
#endregion

        /// <summary>
        /// Both the template type and its name are the element's local name; its attributes and
        /// child elements become the init values.
        /// </summary>
        private BlockTemplate CreateBlockTemplate(XElement blockElement)
        {
            string type = blockElement.Name.LocalName;
            string name = type;

            Dictionary<string, string> initList = GetElementInitList(blockElement);
            return new BlockTemplate(type, name, initList);
        }

        /// <summary>
        /// Returns null only for InfoBlock types when loadStyle is false. If creation or InitBlock
        /// fails after the block exists, the outer catch throws SequenceException carrying that
        /// block. Otherwise the message names the template when one was built, or reports a
        /// template failure.
        /// </summary>
        private Block LoadBlock(XElement blockElement, IScriptContext context, bool loadStyle, IScriptComponent scriptComponent = null)
        {
            bool ignore = false;
            Block block = null;
            BlockTemplate template = null;

            try
            {
                template = CreateBlockTemplate(blockElement);
                if (!loadStyle && typeof(InfoBlock).IsAssignableFrom(template.Factory.BlockType))
                {
                    return null;
                }

                try
                {
                    block = template.CreateBlock();

                    // When the new block has no text, the element name is used as its text.
                    if (block.Text == null)
                    {
                        block.Text = template.BlockName;
                    }

                    this.InitBlock(block, blockElement, context, scriptComponent);
                }
                catch (Exception e)
                {
                    throw new Exception("Error : could not create block", e);
                }
                
                if (!ignore)
                {
                    // Every block element needs an Id attribute; without one, reading Value throws
                    // and the outer catch turns that into a SequenceException.
                    string id = blockElement.Attribute("Id").Value;
                    block.SerialHints = new SerialHints(id);
                }
            }
            catch (Exception e)
            {
                string errorMessage = "Error : could not create template for a block";

                if (block != null)
                {
                    throw new SequenceException(block, "could not load", e);
                }

                if (template != null)
                {
                    errorMessage =  "Error : could not load block " + template.BlockName;
                }

                throw  new SequenceException(errorMessage, e);
            }

            return block;
        }

        /// <summary>
        /// For a FormattedLogBlock, the argument count from _args_count is applied before Init().
        /// Init(context) runs only for script blocks and only when a context is given. A macro
        /// block takes its path from the MacroSequence child's RelativePath. With a script
        /// component its XML is read and parsed here and then initialised with the current
        /// sequence; without one, loading is handed to the game interface.
        /// </summary>
        void InitBlock(Block block, XElement blockElement, IScriptContext context, IScriptComponent scriptComponent)
        {
            if (block is FormattedLogBlock)
            {
                var logBlock = block as FormattedLogBlock;

                foreach (XElement property in blockElement.Elements())
                {
                    int argumentCount;
                    // The first _args_count child holding an integer is used; a non-integer value
                    // is skipped and the search goes on.
                    if (property.Name == "_args_count" && int.TryParse(property.Value, out argumentCount))
                    {
                        logBlock.SetConnectionCount(argumentCount);
                        break;
                    }
                }
            }

            block.Init();

            if (context != null)
            {
                if (block is ScriptBlock)
                {
                    (block as ScriptBlock).Init(context);
                }
            }

            if (block is Sequences.Blocks.MacroBlock)
            {
                var macroRelativePath = blockElement.Element("MacroSequence").Attribute("RelativePath").Value;
                if (scriptComponent != null)
                {
                    GetMacroElementsFromFile(scriptComponent.GetXML(macroRelativePath), block as Sequences.Blocks.MacroBlock);
                    (block as Sequences.Blocks.MacroBlock).Init(macroRelativePath, this.sequence);
                }
                else
                {
                    var game = Sequence.GameInterface as IGame;
                    game.LoadMacro(block as Sequences.Blocks.MacroBlock, macroRelativePath, sequence, null);
                }
            }
        }

        /// <summary>
        /// Builds a block from the "Error" template, carrying the message and the original block
        /// name as init values.
        /// </summary>
        Block CreateErrorBlock(string errorMessage, string originalBlockName)
        {
            var custom = new Dictionary<string, string>
            {
                { "ErrorMessage", errorMessage },
                { "OriginalBlockName", originalBlockName }
            };

            var template = new BlockTemplate("Error", "Error", custom);
            Block result = template.CreateBlock();
            result.Init();

            return result;
        }

        /// <summary>
        /// Source and Target have the form "BlockId.ConnectionName". Null is returned when either
        /// block id is not in the map, and callers drop those links. Priority is parsed with the
        /// invariant culture, so a non-integer value throws FormatException. The Id attribute is
        /// read only when link hints are on.
        /// </summary>
        private Link LoadLink(XElement linkElement, Dictionary<string, Block> blockIds)
        {
            Link link = null;

            Connection source = FindConnection(linkElement.Attribute("Source").Value, blockIds);
            Connection target = FindConnection(linkElement.Attribute("Target").Value, blockIds);

            if (source != null && target != null)
            {
                link = new Link(source, target);

                if (linkElement.Attribute("Text") != null)
                {
                    link.Text = linkElement.Attribute("Text").Value.Trim();
                }

                if (linkElement.Attribute("Priority") != null)
                {
                    link.Priority = Convert.ToInt32(linkElement.Attribute("Priority").Value.Trim(), CultureInfo.InvariantCulture);
                }

                if (LoadLinkSerialHints)
                {
                    string id = linkElement.Attribute("Id").Value;
                    link.SerialHints = new SerialHints(id);
                }
            }

            return link;
        }

        /**
         * Find a connection given an identifier "BlockId.ConnectionID" and a lookup table "BlockId" -> Block
         */
        private Connection FindConnection(string str, Dictionary<string, Block> blockIds)
        {
            // The split is made at the last dot, so block ids may contain dots: "3.12.Out" gives
            // block "3.12" and connection "Out". With no dot at all, Substring(0, -1) throws
            // ArgumentOutOfRangeException.
            int delimiterIndex = str.LastIndexOf('.');
            string blockId = str.Substring(0, delimiterIndex);
            Block block;
            if (!blockIds.TryGetValue(blockId, out block))
            {
                return null;
            }

            string connectionName = str.Substring(delimiterIndex + 1);
            return block.GetConnection(connectionName);
        }

        /// <summary>
        /// Attributes are added before child elements; a name that appears twice makes
        /// Dictionary.Add throw. An empty child element maps to null, which is how empty string
        /// lists are written by CreateBlockPropertyElements.
        /// </summary>
        Dictionary<string, string> GetElementInitList(XElement element)
        {
            var initList = new Dictionary<string, string>();
            foreach (XAttribute attr in element.Attributes())
            {
                initList.Add(attr.Name.LocalName, attr.Value);
            }

            foreach (XElement child in element.Elements())
            {
                initList.Add(child.Name.LocalName, child.IsEmpty ? null : child.Value);
            }
            return initList;
        }

        /// <summary>
        /// Makes sure the block has an id, then pads both parts of an "a.b" id to six digits.
        /// Example: "3.12" gives "000003000012", so string order matches numeric order while both
        /// parts have at most six digits.
        /// </summary>
        private string GetComparableBlockId(Block block)
        {
            sequence.GetOrCreateBlockId(block);

            string[] comps = block.SerialHints.Id.Split('.');
            return comps[0].PadLeft(6,'0') + comps[1].PadLeft(6, '0');
        }

        /// <summary>
        /// Same padding as for blocks, applied to a link id that the sequence assigns first if it
        /// is missing.
        /// </summary>
        private string GetComparableLinkId(Link link)
        {
            sequence.GetOrCreateLinkId(link);

            string[] comps = link.SerialHints.Id.Split('.');
            return comps[0].PadLeft(6, '0') + comps[1].PadLeft(6, '0');
        }

        /// <summary>
        /// Only serializable properties with a non-null value are written, sorted by name. String
        /// sequences are joined with commas, and an empty list on a string-list property becomes an
        /// empty element that GetElementInitList reads back as null. FormattedLogBlock also adds
        /// _args_count, which InitBlock reads back.
        /// </summary>
        IEnumerable<XElement> CreateBlockPropertyElements(Block block)
        {
            List<XElement> list = new List<XElement>();

            foreach (var property in block.Properties.Where(p => p.ImmediateValue != null && p.Serializable).OrderBy(p => p.Name))
            {
                object value = property.ImmediateValue;
                IEnumerable<string> values = value as IEnumerable<string>;
                if (values != null)
                {

                    if (typeof(IEnumerable<string>).IsAssignableFrom(property.PropertyType) &&
                        (values.Count() == 0))
                    {
                        // return null elements for empty lists,
                        // see GetElementInitList(XElement element) above
                        value = null;
                    }
                    else
                    {
                        value = string.Join(",", values.ToArray());
                    }
                }
                list.Add(new XElement(property.Name, value));
            }

            if (block is FormattedLogBlock)
            {
                list.Add(new XElement("_args_count", (block as FormattedLogBlock).ArgumentCount));
            }

            return list;
        }

        /// <summary>
        /// Error blocks are left out of the map, and a repeated id among the remaining blocks makes
        /// Dictionary.Add throw ArgumentException.
        /// </summary>
        private static Dictionary<string, Block> GetBlockIds(IEnumerable<Block> blocks)
        {
            Dictionary<string, Block> result = new Dictionary<string, Block>();

            foreach (Block block in blocks.Where(block => !(block is Sequences.Blocks.ErrorBlock)))
            {
                result.Add(block.SerialHints.Id, block);
            }

            return result;
        }
    }
}
