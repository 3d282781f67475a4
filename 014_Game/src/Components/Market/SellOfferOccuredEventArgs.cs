/*
 * Handler signature for the sell offer occurred event, taking sender and its arguments.
 */
using Game.Utils;
using Ixtarex.VSS;

namespace Game.Components.Market
{
    public delegate void SellOfferOccuredDelegate(object sender, SellOfferOccuredEventArgs args);
}
