/*
 * Two callbacks taking an anchor object; the not-collected one also takes an offset.
 */
using Ixtarex.Engine;

namespace Game.Components.Market
{
	public delegate void MarketOffersCollectedDelegate(GameObject anchor);
	public delegate void MarketOffersNotCollectedDelegate(GameObject anchor, Vector3 offset);
}
