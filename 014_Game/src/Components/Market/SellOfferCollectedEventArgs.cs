/*
 * Handler signature for the collected sell offer event, taking sender and its arguments.
 */
using Game.Utils;
using Ixtarex.VSS;

namespace Game.Components.Market
{
    public delegate void SellOfferCollectedDelegate(object sender, SellOfferCollectedEventArgs args);
}
