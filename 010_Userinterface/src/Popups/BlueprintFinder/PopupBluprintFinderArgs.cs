/*
 * Bundles one car info value into a plain argument object; callers assign the field after
 * construction.
 */
namespace UserInterface.Popups.BlueprintFinder
{
    using Game.Components.PlayerProfile;

    public class PopupBluprintFinderArgs
    {
        public PlayerProgressionComponent.CarInfo CarInfos;

        public PopupBluprintFinderArgs()
        {
        }
    }
}
