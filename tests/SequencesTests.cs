/*
 * Tests the sequence engine by building sequence XML in memory, loading it and driving it through
 * a test owner. Load turns a block fragment and link strings into a document. Run then attaches a
 * host to the owner's state machine in a fixed order: it sets the variables, assigns and
 * initialises the sequence, and only then starts the machine. Most tests push input by raising the
 * owner's Fired or UpdateState events through Fire and Update and then read host variables or
 * owner fields. The remaining tests call Eval, single blocks, templates or the loader directly,
 * with no host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Ixtarex.Engine;
using Ixtarex.Sequences;
using Xunit;

namespace Tests
{
    /// <summary>
    /// A link from an event block's "Value" connection reads this property, so the float given to
    /// Fire reaches the linked block.
    /// </summary>
    public class SequenceTestArgs : EventArgs
    {
        public float Value { get; set; }
    }

    /// <summary>
    /// Script owner for the tests, in the place of the engine's sequence component: it finds
    /// itself for its own type name and forwards its state machine's events.
    /// </summary>
    public class SequenceTestOwner : IScriptComponent
    {
        /// <summary>
        /// Built in the constructor and given to every host by Run. The SequenceStart and
        /// PostEnterState events add and remove handlers directly on it, so subscribing on the
        /// owner subscribes on the machine.
        /// </summary>
        public readonly StateMachine StateMachine;
        /// <summary>
        /// GetXML returns documents from this map by path, so a macro's RelativePath must be added
        /// here before Load. A path that was never added makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public readonly Dictionary<string, XDocument> Files = new Dictionary<string, XDocument>();

        public SequenceTestOwner()
        {
            StateMachine = new StateMachine(this);
        }

        /// <summary>
        /// Event blocks whose SenderClassName is the Owner constant and whose EventName is "Fired"
        /// run their out connection when Fire raises this.
        /// </summary>
        public event EventHandler<SequenceTestArgs> Fired;
        /// <summary>
        /// Raised by Update. In the state test, a transition whose condition was false becomes true
        /// only after the next Update.
        /// </summary>
        public event EventHandler UpdateState;
        public event EventHandler SequenceStart { add { StateMachine.SequenceStart += value; } remove { StateMachine.SequenceStart -= value; } }
        public event StateChangedDelegate PostEnterState { add { StateMachine.PostEnterState += value; } remove { StateMachine.PostEnterState -= value; } }
        public string State => StateMachine.State;

        public void Fire(float value) => Fired?.Invoke(this, new SequenceTestArgs { Value = value });
        public void Update() => UpdateState?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Holds the last value passed to Report. The done argument is ignored.
        /// </summary>
        public float Reported;
        /// <summary>
        /// The EventOut parameter is declared before value. The method test therefore checks that
        /// the linked "value" connection still binds to the float when an event-output parameter
        /// comes first.
        /// </summary>
        public void Report(MethodBlock.EventOut done, float value) => Reported = value;

        /// <summary>
        /// Time is fixed at 0, so the waiting test advances only through the deltas passed to
        /// host.Update.
        /// </summary>
        public float Time => 0;
        public void GameLog(string message) { }
        /// <summary>
        /// All four lookups ignore the instance, object and component name and resolve by type
        /// alone through Find.
        /// </summary>
        public object GetGameObjectComponent(string instanceName, string type) => Find(type);
        public object GetGameObjectComponent(object gameObject, string type) => Find(type);
        public object GetGameObjectComponentByName(string instanceName, string type, string componentName) => Find(type);
        public object GetGameObjectComponentByName(object gameObject, string type, string componentName) => Find(type);
        /// <summary>
        /// GetGameObject returns the owner itself, and GetSequence gives null.
        /// </summary>
        public object GetGameObject() => this;
        public string GetGameObjectName() => "owner";
        public Sequence GetSequence() => null;
        public IStateMachine GetStateMachine() => StateMachine;
        public XDocument GetXML(string path, bool replaceSequenceCache = false) => Files[path];

        /// <summary>
        /// Returns the owner only when type equals its full name, the value of the Owner constant.
        /// Any other type yields null.
        /// </summary>
        private object Find(string type) => type == GetType().FullName ? this : null;
    }

    /// <summary>
    /// A plain class run as a simple block: its factor can only come through a connection.
    /// </summary>
    [SequenceBlock("TestDouble")]
    public class SequenceTestDouble
    {
        /// <summary>
        /// With immediate values disallowed, the test feeds Factor from a linked constant "3".
        /// Apply then computes Doubled = 3 * 2 = 6, so the write must land before the entry runs.
        /// </summary>
        [BlockParameter(AllowImmediate = false)]
        public float Factor { get; set; }
        public float Doubled;

        [BlockEntry]
        public void Apply() => Doubled = Factor * 2;
    }

    public class SequencesTests
    {
        /// <summary>
        /// Equals SequenceTestOwner's full type name, which is the only name Find resolves to the
        /// owner.
        /// </summary>
        private const string Owner = "Tests.SequenceTestOwner";

        // Links are "block.connection>block.connection", optionally "|text"; their order is their priority.
        private static Sequence Load(SequenceTestOwner owner, string blocks, params string[] links)
        {
            // Links starts empty and gets one element per link string, so a call with no links
            // loads a sequence without links.
            var document = XDocument.Parse("<Sequence><Blocks>" + blocks + "</Blocks><Links/></Sequence>");
            // Each link gets the id "l." plus its index and a Priority equal to that index, so
            // earlier strings rank higher.
            for (int i = 0; i < links.Length; i++)
            {
                string[] parts = links[i].Split('|');
                // Only the part before '|' is split on '>'. "a.out>b.in|n > 2" gives source
                // "a.out", target "b.in" and text "n > 2", and the '>' inside the text survives.
                string[] ends = parts[0].Split('>');
                var link = new XElement("Link", new XAttribute("Id", "l." + i), new XAttribute("Source", ends[0]), new XAttribute("Target", ends[1]), new XAttribute("Priority", i));
                // The Text attribute is added only when a '|' part exists. In the state test this
                // text acts as the transition condition.
                if (parts.Length > 1)
                    link.Add(new XAttribute("Text", parts[1]));
                document.Root.Element("Links").Add(link);
            }
            // As the sequence component loads its file.
            return SequenceLoader.FromXml(document, null, true, false, false, true, "", owner);
        }

        // As the sequence component starts its host and state machine.
        private static SequenceHost Run(SequenceTestOwner owner, Sequence sequence, params (string Name, object Value)[] variables)
        {
            // Variables are set before the sequence is attached and the machine started, so they
            // exist when the first state is entered.
            var host = new SequenceHost(owner, owner.StateMachine);
            foreach (var variable in variables)
                host.SetVariable(variable.Name, variable.Value);
            host.Sequence = sequence;
            sequence.Init(host);
            host.SetSequence(sequence);
            // Started last, once the host holds the sequence. The unconditioned entry link then
            // moves the machine straight to its first real state.
            owner.StateMachine.Start();
            return host;
        }

        [Fact]
        public void EventRunsBlocksThroughBranch()
        {
            var owner = new SequenceTestOwner();
            // The expression's '>' is written as &gt; inside the XML attribute. The result
            // Variable block feeds both SetVariable blocks, so each branch writes the same
            // variable.
            var sequence = Load(owner,
                $"<Event Id='ev' SenderClassName='{Owner}' EventName='Fired'/><Expression Id='x' ExpressionString='Value * 2 &gt; 5'/><If Id='if'/>" +
                "<Constant Id='big' ConstantValue='big'/><Constant Id='small' ConstantValue='small'/><Variable Id='result' VariableName='result'/>" +
                "<SetVariable Id='setBig'/><SetVariable Id='setSmall'/>",
                "ev.out>x.in", "ev.Value>x.Value", "x.out>if.In", "x.result>if.Bool",
                "if.True>setBig.in", "big.get>setBig.value", "result.get>setBig.variable",
                "if.False>setSmall.in", "small.get>setSmall.value", "result.get>setSmall.variable");
            var host = Run(owner, sequence);

            // Fire(2) gives 2 * 2 = 4, which is not above 5, so the False branch writes "small".
            // Fire(3) gives 6 > 5, so the True branch writes "big".
            owner.Fire(2);
            Assert.Equal("small", host.GetVariable("result"));
            owner.Fire(3);
            Assert.Equal("big", host.GetVariable("result"));
            host.Dispose();
        }

        [Fact]
        public void ExpressionIsEvaluated()
        {
            // ProcessSymbol looks every name up in this map, so changing an entry changes what
            // later runs see.
            var values = new Dictionary<string, object> { ["speed"] = 6, ["name"] = "car", ["pos"] = new Vector3(3, 4, 5) };
            var eval = new Eval();
            eval.ProcessSymbol += (sender, e) => e.Result = values[e.Name];

            // Worked results: (1 + 2) * 3 - -1 = 10. Then 6 * 2 >= 12 and "car" matches, so the ||
            // is true. Vectors scale per component, and (3, 4, 5) % 2 is (1, 0, 1). Numbers come
            // back as float even from the int symbol speed.
            Assert.Equal(10f, eval.Execute("(1 + 2) * 3 - -1", null));
            Assert.Equal(true, eval.Execute("speed * 2 >= 12 && name == \"car\" || !(1 < 2)", null));
            Assert.Equal(new Vector3(6, 8, 10), eval.Execute("pos * 2", null));
            Assert.Equal(new Vector3(1, 0, 1), eval.Execute("pos % 2", null));

            // Tokens are read once and run again against the current values.
            List<Token> tokens = eval.TokenizeExpression("speed - 1");
            // With speed 6 the tokens give 5. After speed becomes 10, the same tokens give 9.
            Assert.Equal(5f, eval.ExecuteTokens(tokens, null));
            values["speed"] = 10;
            Assert.Equal(9f, eval.ExecuteTokens(tokens, null));
        }

        [Fact]
        public void ExpressionErrorsAreReported()
        {
            var eval = new Eval();
            // Syntax faults surface as EvalException from TokenizeExpression, before any symbol is
            // resolved.
            Assert.Contains("Operand expected", Assert.Throws<EvalException>(() => eval.TokenizeExpression("1 +")).Message);
            Assert.Contains("Closing parenthesis expected", Assert.Throws<EvalException>(() => eval.TokenizeExpression("(1 + 2")).Message);
            Assert.Contains("without matching", Assert.Throws<EvalException>(() => eval.TokenizeExpression("1 + 2)")).Message);
            Assert.Contains("Operator expected", Assert.Throws<EvalException>(() => eval.TokenizeExpression("a b")).Message);
            Assert.Contains("logical", Assert.Throws<EvalException>(() => eval.TokenizeExpression("a + b && c")).Message);
            Assert.Contains("multiple decimal", Assert.Throws<EvalException>(() => eval.TokenizeExpression("1.2.3")).Message);
            // This Eval has no ProcessSymbol handler, so "a" fails only at Execute. Adding a
            // string to a number throws SequenceException rather than EvalException.
            Assert.Contains("Undefined symbol \"a\"", Assert.Throws<EvalException>(() => eval.Execute("a", null)).Message);
            Assert.Throws<SequenceException>(() => eval.Execute("\"a\" + 1", null));

            // Modulo is floored on whole numbers, and a zero divisor gives 0.
            Assert.Equal(2f, eval.Execute("-7 % 3", null));
            Assert.Equal(0f, eval.Execute("7 % 0", null));
        }

        [Fact]
        public void StateMachineRunsThroughItsStates()
        {
            // The field is static and shared by all tests, so its old value is kept and restored
            // in finally even if an assertion fails. It is set to the owner's type name, the one
            // name Find resolves.
            string component = SequenceLoader.SEQUENCE_COMPONENT_TXT;
            SequenceLoader.SEQUENCE_COMPONENT_TXT = Owner;
            try
            {
                var owner = new SequenceTestOwner();
                var sequence = Load(owner, "<State Id='entry' State='Entry'/><State Id='a' State='A'/><State Id='b' State='B'/>",
                    "entry.out>a.in", "a.out>b.in|n > 2");
                // n starts at 1, so the condition n > 2 on the A to B link is false. The machine
                // stays in A until n becomes 5 and Update runs.
                var host = Run(owner, sequence, ("n", 1f));

                Assert.Equal("A", owner.State);
                owner.Update();
                Assert.Equal("A", owner.State);
                host.SetVariable("n", 5f);
                owner.Update();
                Assert.Equal("B", owner.State);
                host.Dispose();
            }
            finally
            {
                SequenceLoader.SEQUENCE_COMPONENT_TXT = component;
            }
        }

        [Fact]
        public void MacroRunsBetweenItsPublicConnections()
        {
            var owner = new SequenceTestOwner();
            // The macro's public connections In, X, Out and Y map to block m's in, x, out and
            // result. The outer sequence links to these public names.
            owner.Files["double.macro"] = XDocument.Parse(
                "<MacroSequence><Blocks><Expression Id='m' ExpressionString='x * 2'/></Blocks><Links/><PublicConnections>" +
                "<Connection Name='In' Type='Input' OriginalBlockId='m' OriginalName='in'/><Connection Name='X' Type='Parameter' OriginalBlockId='m' OriginalName='x'/>" +
                "<Connection Name='Out' Type='Output' OriginalBlockId='m' OriginalName='out'/><Connection Name='Y' Type='Result' OriginalBlockId='m' OriginalName='result'/>" +
                "</PublicConnections></MacroSequence>");
            var sequence = Load(owner,
                $"<Event Id='ev' SenderClassName='{Owner}' EventName='Fired'/><Macro Id='macro'><MacroSequence RelativePath='double.macro'/></Macro>" +
                "<Variable Id='result' VariableName='result'/><SetVariable Id='set'/>",
                "ev.out>macro.In", "ev.Value>macro.X", "macro.Out>set.in", "macro.Y>set.value", "result.get>set.variable");
            var host = Run(owner, sequence);

            // Fire(4) passes 4 into X, and x * 2 gives 8 out of Y, which is written as a float.
            owner.Fire(4);
            Assert.Equal(8f, host.GetVariable("result"));
            host.Dispose();
        }

        [Fact]
        public void MethodIsCalledWithItsEventOutputDeclaredBeforeAValue()
        {
            var owner = new SequenceTestOwner();
            // The Method block calls the owner's Report, found through Find by the Owner class
            // name.
            var sequence = Load(owner,
                $"<Event Id='ev' SenderClassName='{Owner}' EventName='Fired'/><Method Id='m' ClassName='{Owner}' MethodName='Report'/>",
                "ev.out>m.in", "ev.Value>m.value");
            var host = Run(owner, sequence);

            owner.Fire(3);
            Assert.Equal(3f, owner.Reported);
            host.Dispose();
        }

        [Fact]
        public void SimpleBlockWritesALinkedConnectionOnlyParameterBeforeItsEntry()
        {
            // Runs with no sequence or host. The link is added only on the Factor end, and the
            // constant's string "3" must reach the float property as 3.
            var doubler = new SequenceTestDouble();
            var block = new SimpleBlock("TestDouble", doubler);
            var constant = new ConstantBlock { ConstantValue = "3" };
            Connection factor = block.GetConnection("Factor");
            factor.AddLink(new Link(constant.GetConnection("get"), factor));

            // Running through the "Apply" connection calls the [BlockEntry] method.
            block.Run(block.GetConnection("Apply"), null, new RunResult());
            Assert.Equal(6f, doubler.Doubled);
        }

        [Fact]
        public void BehaviourTreeResultsDecideWhichChildrenRun()
        {
            var owner = new SequenceTestOwner();
            // The event's out feeds three independent trees. The constant '1' is stored as int 1,
            // unlike expression results, which are floats.
            var sequence = Load(owner,
                $"<Event Id='ev' SenderClassName='{Owner}' EventName='Fired'/><Constant Id='one' ConstantValue='1'/>" +
                "<Sequencer Id='seq1'/><Success Id='ok1'/><Variable Id='a' VariableName='a'/><SetVariable Id='setA'/>" +
                "<Sequencer Id='seq2'/><Inverter Id='inv'/><Success Id='ok2'/><Variable Id='b' VariableName='b'/><SetVariable Id='setB'/>" +
                "<Selector Id='sel'/><Failure Id='ko'/><Variable Id='c' VariableName='c'/><SetVariable Id='setC'/>",
                "ev.out>seq1.in", "ev.out>seq2.in", "ev.out>sel.in",
                "seq1.out>ok1.in", "seq1.out>setA.in", "one.get>setA.value", "a.get>setA.variable",
                "seq2.out>inv.in", "inv.out>ok2.in", "seq2.out>setB.in", "one.get>setB.value", "b.get>setB.variable",
                "sel.out>ko.in", "sel.out>setC.in", "one.get>setC.value", "c.get>setC.variable");
            var host = Run(owner, sequence);

            // The fired value 0 is unused; the event only starts the three trees.
            owner.Fire(0);
            Assert.Equal(1, host.GetVariable("a"));  // a sequencer goes on after a success
            Assert.Null(host.GetVariable("b"));      // the inverter makes the success a failure, which stops the sequencer
            Assert.Equal(1, host.GetVariable("c"));  // a selector goes on after a failure
            host.Dispose();
        }

        [Fact]
        public void WaitingBlockHoldsItsFiberUntilTimeHasPassed()
        {
            var owner = new SequenceTestOwner();
            // The wait time comes from the constant 1, so the block needs one second of
            // accumulated deltas.
            var sequence = Load(owner,
                $"<Event Id='ev' SenderClassName='{Owner}' EventName='Fired'/><Constant Id='one' ConstantValue='1'/>" +
                "<WaitTime Id='wait'/><Variable Id='done' VariableName='done'/><SetVariable Id='set'/>",
                "ev.out>wait.in", "one.get>wait.time", "wait.out>set.in", "one.get>set.value", "done.get>set.variable");
            var host = Run(owner, sequence);

            // The first Update brings 0.6, which is under 1, so nothing is set. The second brings
            // the total to 1.2, so the fiber goes on and writes done.
            owner.Fire(0);
            host.Update(0.6f);
            Assert.Null(host.GetVariable("done"));
            host.Update(0.6f);
            Assert.Equal(1, host.GetVariable("done"));
            host.Dispose();
        }

        [Fact]
        public void SavedValuesAreReadBackIntoProperties()
        {
            // The saved values are read into the block's properties. The "Unknown" key matches no
            // property and creates no output.
            var block = (SwitchBlock)new BlockTemplate("Switch", "Switch", new Dictionary<string, string> { ["Outputs"] = "red,green", ["Unknown"] = "x" }).CreateBlock();
            block.Init();
            // Outputs "red,green" yields red and green in order, and Init appends "default" after
            // them.
            Assert.Equal(new[] { "red", "green", "default" }, block.Connections.Where(c => c.Type == ConnectionType.Output).Select(c => c.Name));
        }

        [Fact]
        public void LoaderRejectsBrokenDocuments()
        {
            // Rejected in turn: unparseable XML, a root other than Sequence, a missing Links
            // element, and an unknown block type.
            Assert.Throws<SequenceException>(() => SequenceLoader.FromString("<Sequence", null));
            Assert.Throws<SequenceException>(() => SequenceLoader.FromString("<Blocks/>", null));
            Assert.Throws<SequenceException>(() => SequenceLoader.FromString("<Sequence><Blocks/></Sequence>", null));
            Assert.Throws<SequenceException>(() => SequenceLoader.FromString("<Sequence><Blocks><NoSuchBlock Id='x'/></Blocks><Links/></Sequence>", null));

            // A link whose end is not in the file is dropped.
            var sequence = SequenceLoader.FromString("<Sequence><Blocks><If Id='if'/></Blocks><Links><Link Id='l' Source='if.True' Target='gone.in'/></Links></Sequence>", null);
            // The loader drops the link whose target block "gone" is missing, instead of failing
            // the whole load.
            Assert.Empty(sequence.Links);
        }

        [Fact]
        public void DisposingOneHostKeepsTheExternVariablesOfAnother()
        {
            var owner = new SequenceTestOwner();
            var host = Run(owner, Load(owner, "<If Id='if'/>"));
            // Extern variables are read and written through the VariableContext argument. The
            // other host is disposed afterwards, and the value must still read as 7.
            host.SetVariable("sharedScore", 7, VariableContext.Extern);
            var otherOwner = new SequenceTestOwner();
            var other = Run(otherOwner, Load(otherOwner, "<If Id='if'/>"));

            other.Dispose();
            Assert.Equal(7, host.GetVariable("sharedScore", VariableContext.Extern));
            host.Dispose();
        }
    }
}
