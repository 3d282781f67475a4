namespace Ixtarex.Sequences
{
    /// <summary>
    /// Outcome of one Fiber.Run: all of its flow has run, some block still waits, or it stopped
    /// at a breakpoint.
    /// </summary>
    public enum FiberResult
    {
        Completed,
        Pending,
        Breakpoint
    }
}
