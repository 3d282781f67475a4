/*
 * Empty event arguments for market-change notifications; they carry no data.
 */
using System;

namespace Game.Components.Market
{
    public class MarketChangedEventArgs : EventArgs { }

}  // namespace Game.Components.Market
