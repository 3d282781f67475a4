/*
 * Keeps one on/off flag per block instance. The flag starts from the startvalue property whenever
 * Init runs. A signal on "in" continues through outOn or outOff according to the flag, and a
 * signal on "toggle" flips it without continuing the flow. Example: with startvalue false, in →
 * outOff, toggle, in → outOn.
 */
using Ixtarex.Engine;

namespace Ixtarex.Sequences
{
    [SequenceBlockAttribute("Toggle", "Action")]
    public class ToggleBlock : ActionBlock
    {
        SequenceProperty<bool> StartValueProperty;

        public Connection InConnection { get; private set; }
        public Connection ToggleConnection { get; private set; }

        public Connection OutOnConnection { get; private set; }
        public Connection OutOffConnection { get; private set; }

        private bool CurrentValue { get; set; }


        public ToggleBlock()
        {
            InConnection = AddInput("in");
            ToggleConnection = AddInput("toggle");
            OutOnConnection = AddEventOutput("outOn");
            OutOffConnection = AddEventOutput("outOff");
            StartValueProperty = AddProperty<bool>("startvalue", false);

            Text = "Toggle";
        }

        public override void Init()
        {
            base.Init();
            // The flag lives on the block, not in the script context, so every run of the same
            // block shares it until the next Init.
            CurrentValue = StartValueProperty.ImmediateValue;
        }

        public override void Run(Connection input, IScriptContext context, RunResult result)
        {
            if (input == InConnection)
                result.Set(CurrentValue ? OutOnConnection : OutOffConnection);
            else if (input == ToggleConnection)
            {
                CurrentValue = !CurrentValue;
                // Toggling ends the flow here with no output.
                result.Set(null);
            }
        }
    }
}
