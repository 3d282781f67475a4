using Game.Utils;

namespace Game.Components.PlayerProfile
{
	/// <summary>
	/// Raised when writing the market profile fails.
	/// </summary>
	public delegate void SetProfileMarketFailedDelegate(object sender, SetProfileMarketFailedEventArgs args);
}
