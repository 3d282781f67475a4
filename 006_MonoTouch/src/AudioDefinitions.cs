using System.Collections.Generic;

namespace Ixtarex.VSS
{
    /// <summary>
    /// A game parameter read from the "game_parameters" section of a VSS bank.
    /// </summary>
    public class AudioVariableDefinition
    {
        public string Label { get; set; }
        public float Default { get; set; }
        public float Minimum { get; set; }
        public float Maximum { get; set; }
    }

    /// <summary>
    /// A state set read from the "state_sets" section of a VSS bank, with its state labels in bank
    /// order.
    /// </summary>
    public class AudioStateSetDefinition
    {
        public string Label { get; set; }
        public List<string> States { get; set; }
    }
}
