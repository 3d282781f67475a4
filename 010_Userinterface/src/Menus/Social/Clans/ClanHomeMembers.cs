/*
 * Shows a clan's members in a scrolling list inside the members container, with a button that
 * opens the friends menu for clan invites. Each staging wires the invite button and the list's
 * ItemData handler, and the first staging also builds the list. Unstaging unhooks both and drops
 * the menu reference. SetContent stores the member list and the local player's entry, sizes the
 * list to the member count, and shows the invite button only when the player's rank allows
 * inviting. The list's ItemData events are answered by OnEntryData, which fills the row at the
 * event's index, so SetContent only has effect once staging has built the list.
 */
namespace UserInterface.Menus.Social.Clans
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Ixtarex.Aspects;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Layout;
    using Game.Social;
    using static Game.Social.GameSocialComponent;
    using Game.Utils;
    using UserInterface.Utilities;
    using UserInterface.Widgets;

    [UIAsset("Menus/UITemplates/menu/clans/clans_home_members.ui")]
    public class ClanHomeMembers : ContainerControl, IFastAccess
    {
        /// <summary>
        /// Built once by CreateList and kept across later stagings; stays null if the members
        /// container is missing.
        /// </summary>
        private ScrollingList _memberItemsList;
        /// <summary>
        /// Member list and the local player's own entry, both stored by SetContent and handed to
        /// every row.
        /// </summary>
        private IReadOnlyList<ClanMemberInfo> _members;
        private ClanMemberInfo _currentPlayer;

        /// <summary>
        /// Set by SetContent and cleared on removal, so rows filled after removal get a null menu.
        /// </summary>
        private ClansMenu _menu;

        public ClanHomeMembers()
        {
            this.AddedToStage += this.OnAddedToStage;
            this.RemovedFromStage += this.OnRemovedFromStage;
        }

        [Category("Sprites")]
        public FancyButtonAnimated InviteFriendsButton { get; set; }

        [Category("Sprites")]
        public ContainerControl MembersListContainer { get; set; }

        private void OnAddedToStage(object sender, System.EventArgs e)
        {
            // Runs on every staging; the list itself is created only on the first time the control
            // is staged.
            if (this.InviteFriendsButton != null)
            {
                this.InviteFriendsButton.Label.Text = "menu.INVITE_FRIEND_POPUP_BTN".LocString().ToLocalUpper();
                this.InviteFriendsButton.onClick += this.OnInviteClicked;
            }

            // CreateList already subscribes ItemData, so the else branch only re-subscribes what
            // OnRemovedFromStage removed; doing both would fill each row twice.
            if (this._memberItemsList == null)
                this.CreateList();
            else
                this._memberItemsList.ItemData += this.OnEntryData;
        }

        private void OnRemovedFromStage(object sender, System.EventArgs e)
        {
            if (this.InviteFriendsButton != null)
            {
                this.InviteFriendsButton.onClick -= this.OnInviteClicked;
            }

            if (this._memberItemsList != null)
            {
                this._memberItemsList.ItemData -= this.OnEntryData;
            }

            this._menu = null;
        }

        private void OnInviteClicked()
        {
            var args = new FriendsMenuArgs
            {
                isForClan = true,
                selectTab = FriendsMenu.Tab.MyFriends
            };

            // Nothing is pushed when there is no root or no menu stack.
            PlayerUtils.Root?.MenuStack?.Push(typeof(FriendsMenu), args);
        }

        private void CreateList()
        {
            // Without the container no list is made, and SetContent then returns early.
            if (this.MembersListContainer == null)
                return;

            float listWidth = this.MembersListContainer.AnchorBounds.Width;
            float listHeight = this.MembersListContainer.AnchorBounds.Height;

            var layout = new VerticalLayout
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.TOP,
                VSpacing = 10f
            };

            // The inner area starts 30 down and is 30 shorter than the container: a 400x600
            // container gives inner (0, 30, 400, 570) and outer (0, 0, 400, 600).
            var innerBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 30f,
                listWidth, listHeight - 30f - 0f);
            var outerBounds = new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, listWidth, listHeight);

            // The mask is 30 taller than the container (600 becomes 630) and ignores the mouse so
            // it does not take input meant for the rows.
            var maskSpr = new Ixtarex.Engine.UI.Sprites.RectangleSprite(
                new Ixtarex.Engine.UI.Flash.Geom.Rectangle(0, 0, listWidth, listHeight + 30f), Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black);
            maskSpr.MouseEnabled = maskSpr.MouseChildren = false;

            this._memberItemsList = new ScrollingList(typeof(ClanHomeMemberItem))
            {
                Layout = layout,
                InnerBounds = innerBounds,
                OuterBounds = outerBounds,
                Mask = maskSpr,
            };
            this._memberItemsList.ItemData += this.OnEntryData;

            this.MembersListContainer.AddChild(this._memberItemsList);
        }

        public void SetContent(ClanInfo clan, ClansMenu menu)
        {
            this._menu = menu;
            // The menu is stored even on an early return, so a later staging still has it for the
            // rows.
            if (clan == null || this._memberItemsList == null)
                return;

            this._members = clan.Members;
            // Expects the local player to be a member; First throws InvalidOperationException when
            // no entry has isMe set.
            this._currentPlayer = this._members.First(m => m.Player.isMe);

            // Setting the count is what lets the list ask for row data through ItemData.
            this._memberItemsList.ItemCount = this._members.Count;
            if (this.InviteFriendsButton != null)
            {
                // Any null link in the chain hides the button.
                this.InviteFriendsButton.Visible = this._menu.Social?.PlayerMemberInfo?.Data.Rank.InvitePlayer ?? false;
            }
        }

        private void OnEntryData(object sender, ListViewItemEventArgs e)
        {
            // Each row gets the member at the event's index, plus the local player's entry and the
            // menu.
            var row = e.DisplayItem as ClanHomeMemberItem;
            row.SetContent(this._members[e.ItemIndex], this._currentPlayer, this._menu);
        }
    }
}
