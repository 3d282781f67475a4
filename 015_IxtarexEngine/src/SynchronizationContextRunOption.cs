namespace Ixtarex.Engine
{
    /// <summary>
    /// Default is an alias of Send, so both names share one value and cannot be told apart.
    /// </summary>
    public enum SynchronizationContextRunOption
    {
        Post,
        Send,                                   // Default of SynchronizationContext.Send
        Default = Send                          // Default of SynchronizationContextRunOption
    };
}
