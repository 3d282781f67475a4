/*
 * Handler signature for the completed buy offer event, taking sender and its arguments.
 */
using Game.Utils;
using Ixtarex.VSS;

namespace Game.Components.Market
{
    public delegate void BuyOfferCompletedDelegate(object sender, BuyOfferCompletedEventArgs args);
}
