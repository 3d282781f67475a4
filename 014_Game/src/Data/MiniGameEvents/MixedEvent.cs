namespace Game.Data.MiniGameEvents
{
  /// <summary>
  /// Pairs an effective event with its saved counterpart
  /// </summary>
  internal class MixedEvent
  {
    public IEvent effectiveEvent;
    public IEvent savedEvent;
    /// <summary>
    /// The effective event wins; the saved one is only a fallback when it is null.
    /// </summary>
    public IEvent Event => effectiveEvent ?? savedEvent;
  }
}
