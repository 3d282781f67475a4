/*
 * Clan home screen that joins a details panel and a members panel for one clan. Init stores the
 * clan and menu, fills the details, hooks the leave and chat buttons, and passes the clan on to
 * the members panel; each hook is removed before it is added, so repeated Init calls do not stack
 * handlers. Leaving first shows a confirmation popup and, on confirm, asks the menu to leave the
 * clan, passing a button created here. Chat either returns to a clan side panel already on the
 * menu stack or clears the stack down to the HUD and pushes a new one. Removal unhooks the buttons
 * and clears the stored clan and menu.
 */
namespace UserInterface.Menus.Social.Clans
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using static Game.Social.GameSocialComponent;
    using Game.Utils;
    using UserInterface.Menus.HUD;
    using UserInterface.Popups;
    using UserInterface.Utilities;
    using UserInterface.Widgets;
    using UserInterface.Widgets.FullWidthWindow;

    [UIAsset("Menus/UITemplates/menu/clans/clans_home.ui")]
    public class ClanHomeView : ContainerControl, IFastAccess
    {
        private ClanInfo _clan;
        private ClansMenu _menu;
        private FancyButton _confirmLeaveClanButton;

        public ClanHomeView()
        {
            this.RemovedFromStage += this.OnRemovedFromStage;
        }

        [Category("Sprites")]
        public ClanHomeDetails ClanDetails { get; set; }

        [Category("Sprites")]
        public ClanHomeMembers ClanMembers { get; set; }

        /// <summary>
        /// Null when the root is not a RootAction; ToChat uses it without a null check.
        /// </summary>
        private MenuStack MenuStack => (PlayerUtils.Root as RootAction)?.MenuStack;

        public void Init(ClanInfo clan, ClansMenu menu)
        {
            this._clan = clan;
            this._menu = menu;
            // A new button on every Init, created in code rather than taken from the layout; it is
            // what the menu's LeaveClan receives.
            this._confirmLeaveClanButton = new FancyButton();
            if (this.ClanDetails != null)
            {
                this.ClanDetails.SetContent(clan);

                if (this.ClanDetails.LeaveClanButton != null)
                {
                    this.ClanDetails.LeaveClanButton.onClick -= this.LeaveClan;
                    this.ClanDetails.LeaveClanButton.onClick += this.LeaveClan;
                }

                if (this.ClanDetails.ChatButton != null)
                {
                    this.ClanDetails.ChatButton.onClick -= this.ToChat;
                    this.ClanDetails.ChatButton.onClick += this.ToChat;
                }

                // Hooked only inside the details branch, so without ClanDetails this button has no
                // handler.
                this._confirmLeaveClanButton.onClick -= this.ConfirmLeaveClan;
                this._confirmLeaveClanButton.onClick += this.ConfirmLeaveClan;
            }

            if (this.ClanMembers != null) this.ClanMembers.SetContent(clan, this._menu);
        }

        private void LeaveClan()
        {
            FullWidthAdaptableConfirmPopupData data = new FullWidthAdaptableConfirmPopupData()
            {
                Title = "menu.CONFIRM_LEAVE_CLAN_TITLE".LocString(),
                Description = "menu.CONFIRM_LEAVE_CLAN_DESC".LocString(this._clan.DisplayName),
                ConfirmAction = (bool confirm) =>
                {
                    if (confirm)
                        this.ConfirmLeaveClan();
                }
            };

            PlayerUtils.Root.PopupManager.ShowPopup(new PopupData(typeof(FullWidthAdaptablePopup), data));
        }

        private void ConfirmLeaveClan()
        {
            // Does nothing once removal has cleared the menu.
            this._menu?.LeaveClan(this._clan, this._confirmLeaveClanButton);
        }

        private void ToChat()
        {
            // An existing clan side panel is reused by popping what is above it, so a second copy
            // is never pushed.
            if (this.MenuStack.Contains(typeof(ClanSidePanelMenu)))
            {
                this.MenuStack.PopAllAbove(typeof(ClanSidePanelMenu));
            }
            else
            {
                // Clears everything above the HUD before pushing the side panel.
                this.MenuStack.PopAllAbove(typeof(HUD));
                this.MenuStack.Push(typeof(ClanSidePanelMenu));
            }
        }

        private void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            // The handler removes itself, so only the first removal after construction runs this
            // cleanup.
            this.RemovedFromStage -= this.OnRemovedFromStage;
            if (this.ClanDetails?.LeaveClanButton != null) this.ClanDetails.LeaveClanButton.onClick -= this.LeaveClan;
            if (this.ClanDetails?.ChatButton != null) this.ClanDetails.ChatButton.onClick -= this.ToChat;
            if (this._confirmLeaveClanButton != null) this._confirmLeaveClanButton.onClick -= this.ConfirmLeaveClan;
            this._menu = null;
            this._clan = null;
        }
    }
}
