namespace Ixtarex.Engine
{
    /// <summary>
    /// Count equals the number of protocols and can be used to size per-protocol arrays. It must
    /// stay last.
    /// </summary>
    public enum TransportProtocol : int { Reliable, Unreliable, Count }; // COUNT KEEP IT LAST !!
}
