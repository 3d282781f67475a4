/*
 * Bundles the texts, credential, button label, target player and per-player callback that a friend
 * popup needs to display and act.
 */
using Game.Social;
using EngineOnline.OnlinePlatform;

namespace UserInterface.Popups.Params
{
    class FriendPopupData
    {
        public string title;
        public string desc;
        public Credential Creds;
        public string buttonName;
        public System.Action<PlayerInfo> callback;
        public PlayerInfo friend;
    }
}
