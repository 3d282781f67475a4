
/*
 * Handler signature for the advertise offer event, taking sender and its arguments.
 */
namespace Game.Components.PlayerProfile
{
    public delegate void AdvertiseOfferDelegate(object sender, AdvertiseOfferEventArgs args);
}
