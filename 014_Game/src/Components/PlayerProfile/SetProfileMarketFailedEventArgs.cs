using Game.Utils;
using Ixtarex.Portal;

namespace Game.Components.PlayerProfile
{
	/// <summary>
	/// Raised when writing the market profile fails.
	/// </summary>
	public delegate void SetProfileMarketFailedDelegate(object sender, SetProfileMarketFailedEventArgs args);
}
