/*
 * Bundles a selected storage building with a clan flag that defaults to false.
 */
using Game.Components.Gameplay.Buildings;

namespace UserInterface.Menus.Offer
{
    public class OfferMenuArgs
    {
        internal StorageComponent selectedBuilding;
        internal bool isForClan = false;
    }
}
