namespace Ixtarex.Sequences
{
    /// <summary>
    /// VariableContext possiblity enum
    /// </summary>
    public enum VariableContext
    {
        /// <summary>
        /// From host system
        /// </summary>
        Extern,

        /// <summary>
        /// From the global system
        /// </summary>
        Global,

        /// <summary>
        /// From the sequence current context
        /// </summary>
        Sequence,

        /// <summary>
        /// Scope of the running fiber.
        /// </summary>
        Fiber
    }

    /// <summary>
    /// Result of looking up a symbol by name.
    /// </summary>
    public enum SymbolStatus
    {
        OK,
        UndefinedSymbol
    }
}
