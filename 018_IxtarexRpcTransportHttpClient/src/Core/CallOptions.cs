namespace Ixtarex.Rpc.Core
{
    /// <summary>
    /// Options of one call; its metadata travels with the request.
    /// </summary>
    public sealed class CallOptions
    {
        public MetadataCollection Metadata { get; } = new MetadataCollection();
    }
}
