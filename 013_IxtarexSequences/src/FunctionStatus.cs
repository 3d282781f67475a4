namespace Ixtarex.Sequences
{
    /// <summary>
    /// Result of looking up a function by name.
    /// </summary>
    public enum FunctionStatus
    {
        OK,
        UndefinedFunction,
        WrongParameterCount
    }
}
