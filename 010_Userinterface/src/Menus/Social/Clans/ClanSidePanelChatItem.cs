/*
 * Renders one clan chat message as a row. It fills in the sender's name (coloured differently when
 * the local player sent it), a role label and an avatar logo, then shows either plain text or a
 * token request sub-panel, and sizes the row to fit. SetContent must run before the item advances,
 * because SetTimeLabel reads the stored message on every frame. Advance re-arms NeedsAdvance each
 * time, so the relative "ago" label keeps updating.
 */
namespace UserInterface.Menus.Social.Clans
{
	using System;
	using System.ComponentModel;
	using Game;
	using Game.Components.PlayerProfile;
	using Game.Data;
	using Game.Data.Extensions;
	using static Game.Social.GameSocialComponent;
	using Game.Utils;
	using UserInterface.Components.Generic;
	using UserInterface.Components.Info;
	using UserInterface.Controls;
	using UserInterface.Menus.EmpireBrand;
	using UserInterface.Utilities;
	using UserInterface.Widgets;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Engine.UI.Flash.Filters;
	using Ixtarex.Engine.UI.Flash.Geom;
	using Ixtarex.Engine.UI.Sprites;
	using Ixtarex.Util;
	using EngineOnline;
	using EngineOnline.Engine;

	[UIAsset("Menus/UITemplates/menu/clans/clans_side_panel_chat_item.ui")]
	public class ClanSidePanelChatItem: ContainerControl
	{
		public ClanSidePanelChatItem()
		{
		}

		[Category("Sprites")]
		public TextBase PlayerName { get; set; }

		[Category("Sprites")]
		public TextBase PlayerTitle { get; set; }

		[Category("Sprites")]
		public TextBase TimeLabel { get; set; }

		[Category("Sprites")]
		public TextBase Message { get; set; }

		[Category("Sprites")]
		public ClanSidePanelChatItemRequest Request { get; set; }

		[Category("Sprites")]
		public TrianglesPatternBackground Background { get; set; }

		[Category("Sprites")]
		public NineSliceSprite Shadow { get; set; }

		[Category("Sprites")]
		public ContainerControl LogoContainer { get; set; }

		private LocalizationComponent _localization => GameDll.World.GetGlobalComponent<LocalizationComponent>();

		private BaseChatMessage _chatMessage;
		private ClanInfo _clan;

		public void SetContent(BaseChatMessage data, ClanInfo clan, ClanSidePanel menu)
		{
			_chatMessage = data;
			_clan = clan;

			// Compares the sender's credential with the current session's; the result picks the
			// name label and colour and is handed to the request panel to choose between claim and
			// donate.
			bool isMe = _chatMessage?.Message.Sender.Credential == Stage.World.GetAuthentication().Session.Credential;

			if (PlayerName != null)
			{
				PlayerName.HtmlText = isMe ? "menu.YOU".LocString() : _localization.ApplyVirtualFont(_chatMessage?.Message.Sender.Nickname.ToLocalUpper(), PlayerName.FontName);
				// Own messages get a distinct colour, while other senders' names stay white.
				PlayerName.TextColor32 = isMe ? Color32.ParseHex("ffc000") : Color32.ParseHex("ffffff");
			}

			// The sender is labelled president only when their credential matches the clan
			// owner's, otherwise member.
			if (PlayerTitle != null)
				PlayerTitle.Text = _chatMessage?.Message.Sender.Credential == _clan?.Clan.Owner.Credential ? "menu.PRESIDENT".LocString() : "menu.MEMBER".LocString();

			if (LogoContainer != null)
			{
				string url = _chatMessage?.Message.Sender.AvatarUrl;
				var empireLogo = new EmpireLogo(new PlayerProfileComponent.EmpireLogoData(url));
				// Clearing first keeps logos from stacking when SetContent is called again on the
				// same item.
				LogoContainer.RemoveAllChildren();
				LogoContainer.AddChild(empireLogo);
				LogoContainer.ScaleX = LogoContainer.ScaleY = 0.192f;
			}

			// Both are hidden up front so that only the branch below makes one visible; Resize
			// reads Request.Visible to decide which one to measure.
			if (Message != null) Message.Visible = false;
			if (Request != null) Request.Visible = false;

			// Only a DataChatMessage carrying ClanTokenRequestData gets the request layout; every
			// other message is shown as text.
			if (_chatMessage is DataChatMessage message && message.Data is ClanTokenRequestData tokenRequest)
			{
				SetRequestContent(tokenRequest, isMe, menu);
			}
			else
			{
				SetTextContent();
			}

			SetTimeLabel();
			Resize();

			// Setting this makes the engine call Advance, which keeps the time label current.
			NeedsAdvance = true;
		}

		private void SetTextContent()
		{
			if (Message != null)
			{
				// PlainText is set first so the virtual font is applied to the raw message text.
				Message.PlainText = _chatMessage?.Text;
				Message.HtmlText = _localization.ApplyVirtualFont(Message.PlainText, Message.FontName);
				Message.Visible = true;
			}

			if (Background != null)
			{
				Background.Color1 = Color32.ParseHex("005eb8");
				Background.Color2 = Color32.ParseHex("00c4fa");
			}
		}

		private void SetRequestContent(ClanTokenRequestData tokenRequest, bool isMe, ClanSidePanel menu)
		{
			Token token = tokenRequest.tokenId.ToToken();

			if (Request != null)
			{
				Request.SetContent(tokenRequest, isMe, menu);
				Request.Visible = true;
			}

			if (Background != null)
			{
				// A request counts as complete when the amount claimed equals the amount
				// requested, which switches the background to the muted pair.
				bool isComplete = tokenRequest.amountClaimed == tokenRequest.amountRequested;

				Background.Color1 = isComplete ? Color32.ParseHex("393e47") : Color32.ParseHex("01615e");
				Background.Color2 = isComplete ? Color32.ParseHex("666d81") : Color32.ParseHex("05a8a3");
			}
		}

		public override void Advance(ref TimeSpan dt)
		{
			base.Advance(ref dt);
			// Re-set on every frame so advancing never stops while the item exists.
			NeedsAdvance = true;

			RefreshContent();
		}

		private void RefreshContent()
		{
			SetTimeLabel();
		}

		private void SetTimeLabel()
		{
			// Elapsed time is taken in UTC; for a message 90 seconds old, FormatDuration receives
			// 1:30 and the result fills the localized "ago" string.
			TimeSpan timeSpan = DateTime.UtcNow - _chatMessage.Time;
			if (TimeLabel != null)
				TimeLabel.Text = ("menu.DURATION_AGO").LocString(_localization.FormatDuration(timeSpan));
		}

		private void Resize()
		{
			bool hasRequest = Request?.Visible ?? false;
			if (hasRequest)
			{
				// Request bottom plus 16 of padding; for example, Y 40 and Height 120 give 176.
				float height = Request.Y + Request.Height + 16;
				SetHeight(height);
			}
			else
			{
				// The text layout takes the larger of two heights: the logo with a margin equal to
				// its Y above and below, or the text bottom plus 16. For example, a logo of 60 at
				// Y 10 gives 80, and text of 20 at Y 30 gives 66, so the row is 80.
				float logoHeight = LogoContainer.AnchorBounds.Height + LogoContainer.Y * 2;
				float textHeight = Message.Y + Message.TextHeight + 16;
				SetHeight(Math.Max(logoHeight, textHeight));
			}
		}

		private void SetHeight(float height)
		{
			// The width is kept and only the height changes; the background follows it, and the
			// shadow is drawn 35 taller.
			float width = AnchorBounds.Width;
			AnchorBounds = new Rectangle(0, 0, width, height);
			if (Background != null)
				Background.BackgroundSize = new Vector2(width, height);

			if (Shadow != null)
				Shadow.Height = height + 35;
		}
	}
}
