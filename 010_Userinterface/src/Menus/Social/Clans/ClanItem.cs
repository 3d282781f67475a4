/*
 * One entry in a clan list, showing the clan's name, description, member count, language and
 * minimum level, plus a join button. SetContent stores the clan and a join callback supplied by
 * the owner. The enabled join button shows when the player has no clan and no pending request, the
 * disabled one when the player has no clan but a request is pending; both are hidden when the
 * player is already in a clan. Clicking the enabled button hands the clan and button to the
 * callback; tapping the disabled one raises a request-limit error. Staging hooks and unhooks these
 * handlers, and Dispose removes the staging subscriptions themselves.
 */
namespace UserInterface.Menus.Social.Clans
{
    using System;
    using System.ComponentModel;
    using EngineOnline.Engine;
    using Game;
    using Ixtarex.Aspects;
    using Ixtarex.Engine;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Game.Components;
    using Game.Social;
    using static Game.Social.GameSocialComponent;
    using Game.Utils;
    using UserInterface.Controls;
    using UserInterface.Utilities;
    using UserInterface.Widgets;

    [UIAsset("Menus/UITemplates/menu/clans/clans_clan_item.ui")]
    public class ClanItem : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Looked up again on every access, through the root stage's world and the FedId from this
        /// control's own stage authentication; SetContent reads its PlayerClan.
        /// </summary>
        private GameSocialComponent _social => PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(this.Stage.World.GetAuthentication().FedId);
        private Ixtarex.Engine.LocalizationComponent _localization => GameDll.World.GetGlobalComponent<LocalizationComponent>();
        private Game.Components.GameComponent _gameComponent => GameDll.World?.GetGlobalComponent<Game.Components.GameComponent>();

        private ClanInfo _clan;
        /// <summary>
        /// Owner-supplied action run by the enabled join button with this entry's clan.
        /// </summary>
        private Action<ClanInfo, FancyButton> _onJoinClan;

        public ClanItem()
        {
            this.AddedToStage += this.OnAddedToStage;
            this.RemovedFromStage += this.OnRemovedFromStage;
        }

        [Category("Sprites")]
        public TextBase ClanName { get; set; }

        [Category("Sprites")]
        public TextBase ClanDescription { get; set; }

        [Category("Sprites")]
        public FancyButtonAnimated JoinButton { get; set; }

        [Category("Sprites")]
        public FancyButtonAnimated JoinButtonDisabled { get; set; }

        [Category("Sprites")]
        public TextBase MembersCount { get; set; }

        [Category("Sprites")]
        public TextBase Language { get; set; }

        [Category("Sprites")]
        public TextBase MinLevel { get; set; }

        private void OnAddedToStage(object sender, System.EventArgs e)
        {
            if (this.JoinButton != null) this.JoinButton.onClick += this.OnJoinButtonClicked;
            if (this.JoinButtonDisabled != null)
            {
                // Made non-interactable yet kept mouse-enabled so it still gets TouchTap, which is
                // how the player learns why a request cannot be sent.
                this.JoinButtonDisabled.interactable = false;
                this.JoinButtonDisabled.MouseEnabled = true;
                this.JoinButtonDisabled.TouchTap += this.OnJoinButtonDisabledClicked;
            }
        }

        private void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            if (this.JoinButton != null) this.JoinButton.onClick -= this.OnJoinButtonClicked;
            if (this.JoinButtonDisabled != null) this.JoinButtonDisabled.TouchTap -= this.OnJoinButtonDisabledClicked;
        }

        public override void Dispose()
        {
            this.AddedToStage -= this.OnAddedToStage;
            this.RemovedFromStage -= this.OnRemovedFromStage;
        }

        public void SetContent(ClanInfo clan, bool hasPendingRequest, Action<ClanInfo, FancyButton> onJoinClan)
        {
            this._clan = clan;
            this._onJoinClan = onJoinClan;

            // Name and description go through ApplyVirtualFont with each label's own font name
            // before being set as HtmlText.
            if (this.ClanName != null) this.ClanName.HtmlText = this._localization.ApplyVirtualFont(this._clan.Clan.GetDisplayName(), this.ClanName.FontName);
            if (this.ClanDescription != null) this.ClanDescription.HtmlText = this._localization.ApplyVirtualFont(clan.Clan.Description, this.ClanDescription.FontName);
            // Shown as current over limit, for example 12 members of 30 gives "12/30".
            if (this.MembersCount != null) this.MembersCount.Text = $"{this._clan.Clan.MemberCount}/{this._clan.Clan.MemberLimit}";
            if (this.Language != null) this.Language.Text = $"EN/FR";
            if (this.MinLevel != null) this.MinLevel.Text = $"13";
            if (this.JoinButton != null)
            {
                // The two buttons swap on hasPendingRequest: no clan and no request shows only
                // this one, no clan with a request shows only the disabled one, and a player in a
                // clan sees neither.
                this.JoinButton.Visible = this._social.PlayerClan == null && !hasPendingRequest;
                this.JoinButton.Label.Text = "menu.SEND_REQUEST_BUTTON".LocString();
            }
            if (this.JoinButtonDisabled != null)
            {
                this.JoinButtonDisabled.Label.Text = "menu.SEND_REQUEST_BUTTON".LocString();
                this.JoinButtonDisabled.Visible = this._social.PlayerClan == null && hasPendingRequest;
            }
        }

        private void OnJoinButtonClicked()
        {
            // The button is passed along so the callback can act on the button that was pressed.
            this._onJoinClan.Invoke(this._clan, this.JoinButton as FancyButton);
        }

        private void OnJoinButtonDisabledClicked(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // No error is raised when the game component is not available.
            this._gameComponent?.RaiseGameError(new SimpleGameError("menu.ERROR_CLAN_REQUEST_LIMIT_REACHED".LocString()));
        }
    }
}
