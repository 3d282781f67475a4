/*
 * Kinds of pending market transaction: add, remove, buy, collect or advertise an offer, or buy a
 * slot.
 */
namespace Game.Components.PlayerProfile
{
    public enum PendingTransactionType
    {
        ADD_OFFER,
        REMOVE_OFFER,
        BUY_OFFER,
        COLLECT_OFFER,
        ADVERTISE_OFFER,
        BUY_SLOT
    }
}
