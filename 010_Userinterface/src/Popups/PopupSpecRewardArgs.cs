/*
 * Carries the player progression component for a special-reward popup.
 */
namespace UserInterface.Popups
{
    using Ixtarex.Aspects;
    using Game;
    using Game.Components.PlayerProfile;
    using Game.UI;

    public class PopupSpecRewardArgs
    {
        public PlayerProgressionComponent   Progression;
    }
}
