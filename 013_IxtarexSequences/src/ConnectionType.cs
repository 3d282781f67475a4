using System;

namespace Ixtarex.Sequences
{
    /// <summary>
    /// Kind of a block connection. Flags, so a lookup can ask for several kinds at once.
    /// </summary>
    [Flags]
    public enum ConnectionType
    {
        Info = 1 << 0,
        Input = 1 << 1,
        Output = 1 << 2,
        FlowInput = 1 << 3,
        FlowOutput = 1 << 4,
        EventOutput = 1 << 5,
        Instance = 1 << 6,
        Parameter = 1 << 7,
        Result = 1 << 8
    }
}
