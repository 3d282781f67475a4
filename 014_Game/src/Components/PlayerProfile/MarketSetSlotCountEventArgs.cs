
namespace Game.Components.PlayerProfile
{
  /// <summary>
  /// data broadcasted by MarketSetSlotCount
  /// </summary>
  public class MarketSetSlotCountEventArgs : SharedOperationEventArgs
  {
    /// <summary>
    /// sharing: number of slots claimed by player
    /// </summary>
    public int SlotsCount { get; private set; } = 0;

    public MarketSetSlotCountEventArgs() : base() { }
    /// <summary>
    /// Count of market slots claimed by the player, shared through the profile.
    /// </summary>
    public MarketSetSlotCountEventArgs(int count) : base() { SlotsCount = count; }
    /// <summary>
    /// Data is saved in SharedProfileSection.MarketProfileKey
    /// </summary>
    public string GetProfileKey()
    {
      // Every instance stores under the same market section key.
      return SharedProfileSection.MarketProfileKey;
    }
  }
}
