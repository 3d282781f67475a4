/*
 * Handler signature for the newspaper changed event, taking sender and its arguments.
 */
namespace Game.Components.Market
{
    public delegate void NewspaperChangedDelegate(object sender, NewspaperChangedEventArgs args);
}
