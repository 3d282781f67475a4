/*
 * Builds two clan-screen controls: one row per clan member and a panel showing the clan's own
 * details. Each control takes its data through SetContent, and every sprite property is
 * null-checked, so a template without some of them still works. The member row stores the member
 * and the owning ClansMenu in SetContent. Its click handlers read those stored values later, so
 * SetContent has to run before any button is clicked. Kick opens a confirmation popup, and only a
 * positive answer reaches ClansMenu.KickMember.
 */
namespace UserInterface.Menus.Social.Clans
{
	#region Using directives

	#region Using Engine

	using System;
	using System.ComponentModel;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Util;

	#endregion

	#region Using Game DLL

	using Game;
	using Game.Social;
	using Game.Online;

	using EngineOnline.Engine;

	using Lang = Game.Utils.LocStringExtensions;

	#endregion

	#region Using UserInterface DLL

	using UserInterface.Controls;
	using UserInterface.Widgets;
	using UserInterface.Utilities;

	using UserInterface.Menus.HUD;

	using Assets = UserInterface.Assets;
	using FullWidthWindow = UserInterface.Widgets.FullWidthWindow;

	#endregion

	#endregion

	/// <summary>
	/// Row for one clan member; the layout comes from the UIAsset template, and any Sprites
	/// property may be missing.
	/// </summary>
	[UIAsset("Menus/UITemplates/menu/clans/clans_home_member_item.ui")]
	public class ClanHomeMemberItem : ContainerControl
	{
		#region Fields

		/// <summary>
		/// Set by SetContent and read by Visit, AddFriend, Kick and ConfirmKick; the null!
		/// initializer means those handlers expect SetContent to have run first.
		/// </summary>
		private GameSocialComponent.ClanMemberInfo _member = null!;
		/// <summary>
		/// Set by SetContent and cleared in OnRemovedFromStage, so a row added back to the stage
		/// needs SetContent again before a kick can reach the menu.
		/// </summary>
		private ClansMenu _menu = null!;
		/// <summary>
		/// Created in each OnAddedToStage and handed to ClansMenu.KickMember; its own click also
		/// routes to ConfirmKick.
		/// </summary>
		private FancyButton _confirmKickButton;

		#endregion

		#region Properties

		[Category("Sprites")]
		public ImageSprite PlayerImage { get; set; }

		[Category("Sprites")]
		public TextBase PlayerLevel { get; set; }

		[Category("Sprites")]
		public TextBase PlayerName { get; set; }

		[Category("Sprites")]
		public TextBase PlayerTitle { get; set; }

		[Category("Sprites")]
		public ContainerControl ActionsContainer { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated AddFriendButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated VisitButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated KickButton { get; set; }

		[Category("Sprites")]
		public ImageSprite FriendIcon { get; set; }

		/// <summary>
		/// Looked up on every access rather than cached.
		/// </summary>
		private LocalizationComponent localization =>
			Stage.World.GetGlobalComponent<LocalizationComponent>();

		/// <summary>
		/// Null when there is no root, as are the two properties below.
		/// </summary>
		private MenuStack? MenuStack => PlayerUtils.Root?.MenuStack;
		private GameClientComponent GameClientComponent
			=> PlayerUtils.Root?.Stage.World.GetGlobalComponent<GameClientComponent>();
		/// <summary>
		/// Social component of the locally authenticated user, keyed by its FedId; it is used to
		/// check friendship and to send friend requests.
		/// </summary>
		private GameSocialComponent? _social
			=> PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<GameSocialComponent>(
				Stage.World.GetAuthentication().FedId);

		#endregion

		#region Constructors

		public ClanHomeMemberItem()
		{
			// Handlers are attached and detached as the row enters and leaves the stage, so
			// buttons stay wired only while the row is shown.
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		#endregion

		#region Event Handlers

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// A new instance on each add; OnRemovedFromStage unsubscribes from that same instance.
			_confirmKickButton = new FancyButton();

			if (AddFriendButton != null)
				AddFriendButton.onClick += AddFriend;
			if (VisitButton != null)
				VisitButton.onClick += Visit;
			if (KickButton != null)
				KickButton.onClick += Kick;

			_confirmKickButton.onClick += ConfirmKick;
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			if (AddFriendButton != null)
				AddFriendButton.onClick -= AddFriend;
			if (VisitButton != null)
				VisitButton.onClick -= Visit;
			if (KickButton != null)
				KickButton.onClick -= Kick;

			_confirmKickButton.onClick -= ConfirmKick;
			_menu = null!;
		}

		#endregion

		#region Implement Native IDispose

		public override void Dispose()
		{
			// Detaches only the stage handlers.
			AddedToStage -= OnAddedToStage;
			RemovedFromStage -= OnRemovedFromStage;
		}

		#endregion

		#region Public Methods

		public void SetContent(
			GameSocialComponent.ClanMemberInfo member,
			GameSocialComponent.ClanMemberInfo currentPlayer,
			ClansMenu menu)
		{
			var playerInfo = member.Player.info;

			_member = member;
			_menu = menu;

            if (PlayerImage != null) {
				var avatarPath = playerInfo.Avatar;
                // An empty avatar path falls back to the generic friend image from the menu
                // assets.
                PlayerImage.Path = string.IsNullOrEmpty(avatarPath)
					? "Menus/assets/png/" + Assets.friends.img_friend_generic
                    : avatarPath;
                PlayerImage.Height = 100;
                // Copies ScaleY into ScaleX after the height is set, so both axes use the same
                // scale.
                PlayerImage.ScaleX = PlayerImage.ScaleY;
			}

            // Clamps to at least 1; level 0 shows "1", level 7 shows "7".
            if (this.PlayerLevel != null)
                this.PlayerLevel.Text = $"{Math.Max(1, playerInfo.Level)}";

            // An empty name falls back to the localized default empire name, which is then passed
            // through the field's virtual font into HtmlText.
            if (PlayerName != null) {
				var playerName = playerInfo.DisplayName;
                var displayName = string.IsNullOrEmpty(playerName)
                    ? Lang.LocString("menu.DEFAULT_EMPIRE_NAME")
                    : playerName;

                PlayerName.HtmlText =
                    localization.ApplyVirtualFont(displayName, PlayerName.FontName);
			}

            if (PlayerTitle != null)
                PlayerTitle.Text = member.IsLeader ? Lang.LocString("menu.PRESIDENT")
                    : Lang.LocString("menu.MEMBER");

			// If the social component or its friend list is null, the member counts as not a
			// friend; the add button and the friend icon are always shown opposite to each other.
			bool isFriend = _social?.Friends?.IsInGameFriend(_member.FedId) ?? false;
			if (AddFriendButton != null)
                AddFriendButton.Visible = !isFriend;
			if (FriendIcon != null)
                FriendIcon.Visible = isFriend;
			// Depends on whether the viewer is the leader, not on the listed member.
			if (KickButton != null)
                KickButton.Visible = currentPlayer.IsLeader;

            if (ActionsContainer != null) {
                // Hides every action on the viewer's own row; UpdateLayout runs after the
                // visibility change so the container lays itself out again.
                ActionsContainer.Visible = !_member.Player.isMe;
                ActionsContainer.UpdateLayout();
			}
		}

		#endregion

		#region Private Methods

		private void Visit()
		{
			// Loads the member's tycoon by FedId, then closes every menu above the HUD; the
			// null-forgiving operator throws if there is no root.
			GameClientComponent.LoadTycoon(_member.FedId, true);
			MenuStack!.PopAllAbove(typeof(HUD));
		}

		private void AddFriend()
		{
			// The property is read once. The request runs without being awaited, and the floating
			// text appears immediately.
			var social = _social;
			if (social != null)
				MoreAsync.FireAndForgetTask(social.SendFriendRequest(_member.FedId));
			(PlayerUtils.Root as RootAction)?.FloatingText.SendFloatingText(Lang.LocString("menu.FriendRequestSent"));
		}

		private void Kick()
		{
			// Kicking goes through a confirmation popup; the lambda calls ConfirmKick only when
			// the answer is true.
			var popupData = new FullWidthWindow.FullWidthAdaptableConfirmPopupData {
				Title = Lang.LocString("menu.CONFIRM_KICK_FROM_CLAN_TITLE"),
				Description = Lang.LocString("menu.CONFIRM_KICK_FROM_CLAN_DESC", _member.Player.info.DisplayName),
				ConfirmAction = confirm => { if (confirm) ConfirmKick(); }
			};

			PlayerUtils.Root.PopupManager.ShowPopup(
				new(typeof(FullWidthWindow.FullWidthAdaptablePopup), popupData));
		}

		private void ConfirmKick()
		{
			_menu.KickMember(_member.Player.info, _confirmKickButton);
		}

		#endregion
	}
	/// <summary>
	/// Details panel for one clan, filled through SetContent.
	/// </summary>
	[UIAsset("Menus/UITemplates/menu/clans/clans_home_details.ui")]
	public class ClanHomeDetails : ContainerControl
	{
		#region Properties

		[Category("Sprites")]
		public ImageSprite ClanEmblem { get; set; }

		[Category("Sprites")]
		public TextBase ClanName { get; set; }

		[Category("Sprites")]
		public TextBase ClanDescription { get; set; }

		[Category("Sprites")]
		public TextBase MembersCount { get; set; }

		[Category("Sprites")]
		public TextBase Language { get; set; }

		[Category("Sprites")]
		public TextBase MinLevel { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated LeaveClanButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated SettingsButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated ChatButton { get; set; }

		/// <summary>
		/// Resolved through GameDll.World, not the stage's world.
		/// </summary>
		private LocalizationComponent _localization =>
			GameDll.World.GetGlobalComponent<LocalizationComponent>();

		#endregion

		#region Constructors

		public ClanHomeDetails()
		{
			AddedToStage += OnAddedToStage;
		}

		#endregion

		#region Event Handlers

		private void OnAddedToStage(object sender, EventArgs e)
		{
			// Blanks the text fields on each add, so earlier values stay hidden until SetContent
			// fills them.
			if (ClanName != null)
				ClanName.Text = "";
			if (ClanDescription != null)
				ClanDescription.Text = "";
			if (MembersCount != null)
				MembersCount.Text = "";
			if (MinLevel != null)
				MinLevel.Text = "";
			if (Language != null)
				Language.Text = "";
		}

		#endregion

		#region Public Methods

		public void SetContent(GameSocialComponent.ClanInfo clan)
		{
			// A null clan leaves the fields as they are, which is blank after an add.
			if (clan is null) return;

			if (ClanName != null)
				ClanName.HtmlText = _localization.ApplyVirtualFont(clan.Clan.GetDisplayName(), ClanName.FontName);
			if (ClanDescription != null)
				ClanDescription.HtmlText = _localization.ApplyVirtualFont(clan.Clan.Description, ClanDescription.FontName);
			if (MembersCount != null)
				MembersCount.Text = $"{clan.Clan.MemberCount}/{clan.Clan.MemberLimit}";
			// MinLevel and Language get fixed strings that do not depend on the clan.
			if (MinLevel != null)
				MinLevel.Text = $"13";
			if (Language != null)
				Language.Text = $"EN/FR";
		}

		#endregion
	}
}
