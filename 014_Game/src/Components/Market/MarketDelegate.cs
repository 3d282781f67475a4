/*
 * Declares a void delegate taking a sender object and MarketChangedEventArgs.
 */
using Ixtarex.Engine;

namespace Game.Components.Market {
    public delegate void MarketChangedDelegate(object sender, MarketChangedEventArgs args);
}
