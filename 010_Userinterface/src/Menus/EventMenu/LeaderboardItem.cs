/*
 * Fills a leaderboard row template with a player's avatar, name, crew, level and score, and picks
 * outline and medal art by reward tier. SetContent stores the player, then Init shows or hides the
 * player-specific parts depending on whether a player is present. SetRank sets the rank text and
 * tier art, and SetPlayer fills the player fields only for a non-null player. Template parts are
 * null-checked before they are filled. The local player's row gets a distinct background and text
 * color.
 */
using System;
using System.ComponentModel;
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Components.PlayerProfile;
using Game.Data.SemEvents;
using Game.Social;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Aspects;

namespace UserInterface.Menus.EventMenu
{
	[Audited]
	[UIAsset("Menus/UITemplates/menu/event_menu/leaderboard_item.ui")]
	public class LeaderboardItem : ContainerControl
	{
		[Category("Sprites")]
		public NineSliceSprite Background { get; set; }

		[Category("Sprites")]
		public NineSliceSprite Outline { get; set; }

		[Category("Sprites")]
		public ImageSprite MedalImage { get; set; }

		[Category("Sprites")]
		public ImageSprite PlayerImage { get; set; }

		[Category("Sprites")]
		public TextBase RankText { get; set; }

		[Category("Sprites")]
		public TextBase PlayerLevel { get; set; }

		[Category("Sprites")]
		public ImageSprite PlayerLevelBackground { get; set; }

		[Category("Sprites")]
		public TextBase PlayerName { get; set; }

		[Category("Sprites")]
		public TextBase PlayerCrew { get; set; }

		[Category("Sprites")]
		public TextBase PlayerScore { get; set; }

		public Player Data { get; private set; }

		/// <summary>
		/// This is looked up on each access, so the score icon follows whichever event is active
		/// when SetPlayer runs.
		/// </summary>
		private EventComponent _currentEvent => EventManagerComponent.SafeLoader.Client.ActiveEvent;

		public void SetContent(Player data, int rank, int rewardsIndex = -1)
		{
			Data = data;
			Init(data);
			SetRank(rank, rewardsIndex);
			if (data != null)
				SetPlayer(data);
		}

		/// <summary>
		/// With a null player the row keeps only rank, medal, outline and the plain background;
		/// SetPlayer later swaps in the local-player background when needed.
		/// </summary>
		private void Init(Player data)
		{
			if (PlayerImage != null)
				PlayerImage.Visible = data != null;
			if (PlayerScore != null)
				PlayerScore.Visible = data != null;
			if (PlayerLevel != null)
				PlayerLevel.Visible = data != null;
			if (PlayerLevelBackground != null)
				PlayerLevelBackground.Visible = data != null;
			if (PlayerCrew != null)
				PlayerCrew.Visible = data != null;
			if (PlayerName != null)
				PlayerName.Visible = data != null;

			if (Background != null)
				Background.ImagePath = $"Menus/assets/png/{Assets.tle.bg_slot_leaderboard}";
		}

		private void SetPlayer(Player data)
		{
			string playerDisplayName = data.info.DisplayName;
			int playerLevel = data.info.Level;
			// For the local player, name and level come from the live profile instead of the
			// leaderboard data.
			if (data.isMe)
			{
				PlayerProfileComponent playerProfile = GameDll.World.GetPlayerProfile();
				playerDisplayName = playerProfile.EmpireName;
				playerLevel = playerProfile.Level;
			}
			if (PlayerImage != null)
			{
				// A missing avatar falls back to the generic friend picture. The bitmap is drawn
				// as a circle sized from its width, so a 128-wide image gives center (64, 64) and
				// radius 64.
				BitmapData bitmapData = BitmapData.FromFile(!string.IsNullOrEmpty(data.info.Avatar) ? data.info.Avatar : $"Menus/assets/png/{Assets.friends.img_friend_generic}");
				PlayerImage.Graphics.BeginBitmapFill(bitmapData, new Rectangle(0, 0, bitmapData.Width, bitmapData.Height));
				PlayerImage.Graphics.DrawCircle(bitmapData.Width / 2f, bitmapData.Width / 2f, bitmapData.Width / 2f);
				PlayerImage.Graphics.EndFill();
			}
			if (PlayerScore != null)
				PlayerScore.Text = $"{MenuUtils.GetHtmlScaledIcon(_currentEvent?.ScoreToken?.ProductionWheelIcon, 60, 15)} {data.leaderboardScore.LocNumber()}";
			if (PlayerLevel != null)
				PlayerLevel.Text = Math.Max(playerLevel, 1).ToString();
			if (Background != null)
				Background.ImagePath = $"Menus/assets/png/{(data.isMe ? Assets.tle.bg_slot_leaderboard_player : Assets.tle.bg_slot_leaderboard)}";
			if (PlayerName != null)
			{
				LocalizationComponent localization = GameDll.World.GetGlobalComponent<LocalizationComponent>();
				// An empty display name falls back to the localized default empire name; the
				// result goes through ApplyIdealFont before being set as HTML.
				string htmlText = !string.IsNullOrEmpty(playerDisplayName) ? playerDisplayName : "menu.DEFAULT_EMPIRE_NAME".LocString();
				htmlText = localization.ApplyIdealFont(htmlText);
				PlayerName.HtmlText = htmlText;
				PlayerName.TextColor = data.isMe ? 0x34424Eu : 0xC7C7C7u;
				// Without a crew, the name is vertically centered on the background; with a crew,
				// it sits at Y 5 above the crew line.
				PlayerName.Y = string.IsNullOrEmpty(data.info.CrewName) ? Background.Height * 0.5f - PlayerName.Height * 0.5f : 5;
			}
			if (PlayerCrew != null)
			{
				PlayerCrew.Text = string.IsNullOrEmpty(data.info.CrewName) ? "" : data.info.CrewName;
				PlayerCrew.TextColor = data.isMe ? 0x34424Eu : 0xC7C7C7u;
			}
		}

		private void SetRank(int rank, int rewardsIndex)
		{
			if (RankText != null)
				RankText.Text = rank.ToString();
			// A rewardsIndex of 0 or more overrides rank for tier art, and index 0 counts as rank
			// 1. For example, rank 7 with rewardsIndex 1 gets silver art while RankText still
			// shows 7.
			int rewardRank = rewardsIndex >= 0 ? rewardsIndex + 1 : rank;
			if (Outline != null)
			{
				string outlinePath = "";
				if (rewardRank == 1)
					outlinePath = Assets.tle.bg_slot_leaderboard_gold_outline;
				else if (rewardRank == 2)
					outlinePath = Assets.tle.bg_slot_leaderboard_silver_outline;
				else if (rewardRank == 3)
					outlinePath = Assets.tle.bg_slot_leaderboard_bronze_outline;
				if (!string.IsNullOrEmpty(outlinePath))
					Outline.ImagePath = $"Menus/assets/png/{outlinePath}";
				// Tiers outside 1–3 leave the path empty, which hides the outline.
				Outline.Visible = !string.IsNullOrEmpty(outlinePath);
			}
			if (MedalImage != null)
			{
				// The medal is never hidden here; tiers beyond 3 get the generic icon.
				string imagePath = Assets.tle.icon_medal_generic;
				if (rewardRank == 1)
					imagePath = Assets.tle.icon_medal_gold;
				else if (rewardRank == 2)
					imagePath = Assets.tle.icon_medal_silver;
				else if (rewardRank == 3)
					imagePath = Assets.tle.icon_medal_bronze;
				MedalImage.Path = $"Menus/assets/png/{imagePath}";
			}
		}
	}
}
