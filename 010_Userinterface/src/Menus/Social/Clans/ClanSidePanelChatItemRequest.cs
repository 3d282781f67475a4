/*
 * Shows a clan token request inside a chat row: the token image, a progress bar with its count, an
 * owned or claimed count, and a donate, claim or disabled button. Click handlers are attached on
 * AddedToStage and detached on RemovedFromStage and Dispose, so clicks are only handled while the
 * panel is on stage. SetContent stores the request, isMe and the owning panel, and Refresh replays
 * it from that stored state. Donate and claim run asynchronously through the panel's
 * DoLenghtyOperation and refresh the view once they finish.
 */
namespace UserInterface.Menus.Social.Clans
{
	using System;
	using System.ComponentModel;
	using System.Threading.Tasks;
	using Game;
	using Game.Components.PlayerProfile;
	using Game.Data;
	using Game.Data.Extensions;
	using static Game.Social.GameSocialComponent;
	using Game.Utils;
	using UserInterface.Components.Generic;
	using UserInterface.Components.Info;
	using UserInterface.Controls;
	using UserInterface.Utilities;
	using UserInterface.Widgets;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Filters;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Util;
	using EngineOnline.Engine;

	[UIAsset("Menus/UITemplates/menu/clans/clans_side_panel_chat_item_request.ui")]
	public class ClanSidePanelChatItemRequest: ContainerControl
	{
		public ClanSidePanelChatItemRequest()
		{
			// Only the stage events are hooked here; the button handlers wait until the panel is
			// on stage.
			AddedToStage += OnAddedToStage;
			RemovedFromStage += OnRemovedFromStage;
		}

		private void OnAddedToStage(object sender, EventArgs e)
		{
			if (DonateButton != null) DonateButton.onClick += OnDonate;
			if (ClaimButton != null) ClaimButton.onClick += OnClaim;
		}

		private void OnRemovedFromStage(object sender, EventArgs e)
		{
			// Drops the reference to the owning panel once the panel is off stage.
			_menu = null;

			if (DonateButton != null) DonateButton.onClick -= OnDonate;
			if (ClaimButton != null) ClaimButton.onClick -= OnClaim;
		}

		public override void Dispose()
		{
			AddedToStage -= OnAddedToStage;
			RemovedFromStage -= OnRemovedFromStage;

			if (DonateButton != null) DonateButton.onClick -= OnDonate;
			if (ClaimButton != null) ClaimButton.onClick -= OnClaim;

			base.Dispose();
		}

		[Category("Sprites")]
		public TextBase InventoryQuantityText { get; set; }

		[Category("Sprites")]
		public ImageSprite TokenImage { get; set; }

		[Category("Sprites")]
		public RectangleSprite ProgressImage { get; set; }

		[Category("Sprites")]
		public ToolTipHitZone ProgressImageTooltip { get; set; }

		[Category("Sprites")]
		public TextBase ProgressText { get; set; }

		[Category("Sprites")]
		public NineSliceSprite ProgressBackground { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated DonateButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated ClaimButton { get; set; }

		[Category("Sprites")]
		public FancyButtonAnimated DisabledButton { get; set; }

		private InventoryComponent _inventory => GameDll.World.GetInventoryProfile();
		/// <summary>
		/// Resolved anew on each access from the root stage's social service for the authenticated
		/// user.
		/// </summary>
		private Game.Social.GameSocialComponent _social => PlayerUtils.Root?.Stage.World.GetSocial().GetUserComponent<Game.Social.GameSocialComponent>(Stage.World.GetAuthentication().FedId);

		private ClanTokenRequestData _tokenRequest;
		private bool _isMe;
		private ClanSidePanel _menu;

		public void SetContent(ClanTokenRequestData tokenRequest, bool isMe, ClanSidePanel menu)
		{
			_tokenRequest = tokenRequest;
			_isMe = isMe;
			_menu = menu;

			bool isComplete = _tokenRequest.amountClaimed == _tokenRequest.amountRequested;
			Token token = _tokenRequest.tokenId.ToToken();

			if (TokenImage != null)
			{
				TokenImage.Path = MenuUtils.GetTokenImage(token);
				Colorize.SetSaturation(TokenImage, isComplete ? 0 : 1);
				// Car tokens are drawn at 1.5 times the normal size.
				bool isCar = tokenRequest.tokenId.ToTokenData().Data.ToCar() != null;
				TokenImage.ScaleX = TokenImage.ScaleY = isCar ? 1.5f : 1;
			}

			if (ProgressImage != null)
			{
				// Multiplying by 1f forces float division; for example, 3 provided of 10 requested
				// gives 0.3, so the bar is 48.3 wide out of 161.
				float progress = tokenRequest.amountProvided / (tokenRequest.amountRequested * 1f);
				ProgressImage.Width = 161 * progress;
				Colorize.SetSaturation(ProgressImage, isComplete ? 0 : 1);
			}

			if (ProgressImageTooltip != null)
			{
				var tooltipData = new TokenToolTipData(token)
				{
					ShowDesc = true,
					ShowFind = false,
					ShowDuration = false,
				};
				ProgressImageTooltip.TooltipData = tooltipData;
			}

			if (ProgressBackground != null)
			{
				ProgressBackground.ClearColorTransform();
				ProgressBackground.Tint(Ixtarex.Engine.Color32.ParseHex(isComplete ? "32353c" : "1c2e66"));
			}

			if (ProgressText != null)
				ProgressText.Text = $"{tokenRequest.amountProvided}/{tokenRequest.amountRequested}";

			if (InventoryQuantityText != null)
			{
				// On your own request this shows how many of the token you own; on someone else's
				// it shows how many have been claimed.
				if (isMe)
				{
					InventoryQuantityText.Text = "menu.TOKEN_REQUEST_OWNED".LocString(_inventory.GetToken(_tokenRequest.tokenId));
				}
				else
				{
					InventoryQuantityText.Text = "menu.TOKEN_REQUEST_CLAIMED".LocString(_tokenRequest.amountClaimed);
				}
			}

			SetButton();
		}

		private void SetButton()
		{
			bool claimed = _tokenRequest.amountClaimed == _tokenRequest.amountProvided;
			bool completed = _tokenRequest.amountProvided == _tokenRequest.amountRequested;
			bool canClaim = _tokenRequest.amountClaimed < _tokenRequest.amountProvided;
			// Once provided reaches requested, hasItem is false even if the inventory still holds
			// the token.
			bool hasItem = !completed && _inventory.GetToken(_tokenRequest.tokenId) > 0;
			// For example, someone else's request with 5 of 5 provided is inactive; your own
			// request with 3 provided and 3 claimed is inactive because there is nothing left to
			// claim.
			bool inactive = (!_isMe && !hasItem) || (_isMe && !canClaim);

			if (DonateButton != null)
			{
				DonateButton.Label.Text = "menu.DONATE".LocString();
				// Donate is shown only on others' requests and Claim only on your own, and the
				// disabled button replaces either one when inactive.
				DonateButton.Visible = !_isMe && !inactive;
			}

			if (ClaimButton != null)
			{
				ClaimButton.Label.Text = "menu.CLAIM".LocString();
				ClaimButton.Visible = _isMe && !inactive;
			}

			if (DisabledButton != null)
			{
				DisabledButton.Label.Text = "menu.DONATE".LocString();
				// On your own request the disabled button reads Claimed once complete, and Claim
				// otherwise.
				if (_isMe) DisabledButton.Label.Text = completed ? "menu.CLAIMED".LocString() : "menu.CLAIM".LocString();
				DisabledButton.Visible = inactive;
			}
		}

		public void Refresh()
		{
			// Re-runs SetContent with the stored arguments, so the inventory count and button
			// state are read again.
			SetContent(_tokenRequest, _isMe, _menu);
		}

		#region Donate

		private async Task OnDonateAsync()
		{
			// Donates one unit, with the button passed to the panel's operation, then refreshes
			// the view.
			await _menu.DoLenghtyOperation(_social.HelpWithClanTokenAsync(_tokenRequest, 1), DonateButton);
			Refresh();
		}

		private void OnDonate()
		{
			// The task is fired and forgotten so the click handler stays synchronous.
			MoreAsync.FireAndForgetTask(OnDonateAsync());
		}

		#endregion

		#region Claim

		private async Task OnClaimAsync()
		{
			// Claiming takes no request argument and afterwards rebuilds the view from the stored
			// request.
			await _menu.DoLenghtyOperation(_social.ClaimClanTokensAsync(), ClaimButton);
			Refresh();
		}

		private void OnClaim()
		{
			MoreAsync.FireAndForgetTask(OnClaimAsync());
		}

		#endregion
	}
}
