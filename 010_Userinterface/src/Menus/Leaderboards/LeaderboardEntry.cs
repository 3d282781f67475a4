/*
 * Renders one leaderboard row: Init sizes the row and builds the highlight and medal backgrounds
 * once, and SetContent fills name, score, level and crew from a Player and chooses the background
 * by rank. Init must run before SetContent, which uses the sprites Init creates.
 */
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Social;
using UserInterface.Components;
using UserInterface.Controls;
using Game.Utils;
using UserInterface.Assets;
using Game;
using Game.Components.PlayerProfile;
using Ixtarex.Engine;
using Game.Data;
using Ixtarex.Engine.UI.Flash.Events;

namespace UserInterface.Menus.Leaderboards
{
	[UIAsset("Menus/UITemplates/tle/leaderboard_slot.ui")]
	public class LeaderboardEntry : Control
	{
		public Player data { get; private set; }

		private NineSliceSprite _bgGold;
		private NineSliceSprite _bgSilver;
		private NineSliceSprite _bgBronze;
		private NineSliceSprite _blueBg;
		private float _avatarSize;

		private NineSliceSprite bg;
		private TextBase trophy_amount;
		private ImageSprite icon_trophy;
		private TextBase player_name;
		private TextBase crew_name;
		private ImageSprite img_friend;
		private ImageSprite level;
		private TextBase level_number;
		private ImageSprite icon_crew;

		public void Init(float width, float height)
		{
			// Children take no mouse input, so clicks land on the row itself.
			AnchorBounds = new Rectangle(0, 0, width, height);
			MouseChildren = false;
			MouseEnabled = true;

			bg.Width = width;
			bg.Height = height;

			// Highlight for the local player's own row, inserted at index 1 so it sits above the
			// first existing child; SetContent shows it only when data.isMe.
			_blueBg = new NineSliceSprite("Menus/assets/png/" + tle.bg_slot_leaderboard_player, width, height, 35f, 35f, 35f, 35f);
			AddChildAt(_blueBg, 1);

			// Each medal background goes in at index 0, beneath every earlier child, and starts
			// hidden.
			_bgGold = new NineSliceSprite("Menus/assets/png/" + tle.bg_slot_leaderboard_gold, width, height, 35f, 35f, 35f, 35f);
			_bgGold.Visible = false;
			AddChildAt(_bgGold, 0);

			_bgSilver = new NineSliceSprite("Menus/assets/png/" + tle.bg_slot_leaderboard_silver, width, height, 35f, 35f, 35f, 35f);
			_bgSilver.Visible = false;
			AddChildAt(_bgSilver, 0);

			_bgBronze = new NineSliceSprite("Menus/assets/png/" + tle.bg_slot_leaderboard_bronze, width, height, 35f, 35f, 35f, 35f);
			_bgBronze.Visible = false;
			AddChildAt(_bgBronze, 0);
		}

		public void SetContent(Player data, int rank, LeaderboardOrigin origin)
		{	
			this.data = data;
			var name = data.info.DisplayName;
			var level = data.info.Level;

			// For the local player, name and level come from the current profile instead of the
			// leaderboard data.
			if (data.isMe)
			{
				var player = ProfileComponentsExtension.GetPlayerProfile(Game.GameDll.World);
				name = player.EmpireName;
				level = player.Level;
			}

			// Only Boat swaps the trophy icon; other origins leave the current path.
			if(origin == LeaderboardOrigin.Boat)
			{
				icon_trophy.Path = "Menus/assets/png/" + tokens.token_boatorder;
			}

			trophy_amount.Text = data.leaderboardScore.LocNumber();

			var loc = Stage.World.GetGlobalComponent<LocalizationComponent>();
			// A null or empty name falls back to the localized default empire name.
			player_name.HtmlText = loc.ApplyIdealFont(string.IsNullOrEmpty(name) ? "menu.DEFAULT_EMPIRE_NAME".LocString() : name);

			// player level controll
			level_number.AntiSpillType = AntiSpillType.None; 
			// A level of 0 or below is shown as 1.
			level_number.Text = level > 0 ? level.ToString() : "1";

			if(!string.IsNullOrEmpty(data.info.CrewName))
			{
				crew_name.Text = data.info.CrewName;
				icon_crew.Visible = true;
			}
			else
			{
				crew_name.Text = "";
				icon_crew.Visible = false;
			}

			// Rank 2 shows only silver, rank 5 only bg, and rank 0 or below none of the four; the
			// highlight is separate and can stack on a medal.
			_bgGold.Visible = rank == 1;
			_bgSilver.Visible = rank == 2;
			_bgBronze.Visible = rank == 3;
			bg.Visible = rank > 3;
			_blueBg.Visible = data.isMe;
		}
	}
}
