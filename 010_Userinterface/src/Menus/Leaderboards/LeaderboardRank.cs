/*
 * Shows a rank number, with a medal for the top three: Init positions the control and creates
 * gold, silver and bronze bitmaps sized like the template badge, which it hides; SetContent writes
 * the number and shows at most one medal. Init must run before SetContent.
 */
using Game.Social;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components;
using UserInterface.Controls;
using UserInterface.Assets;
using Game;
using Game.Components.PlayerProfile;

namespace UserInterface.Menus.Leaderboards
{
	[UIAsset("Menus/UITemplates/tle/leaderboard_rank.ui")]
	public class LeaderboardRank : Control
	{
		private BitmapBase _goldBadge;
		private BitmapBase _silverBadge;
		private BitmapBase _bronzeBadge;

		private ImageSprite badge;
		private TextBase number;

		public void Init(float width, float height)
		{
			AnchorBounds = new Rectangle(0, 0, width, height);
			// Centers vertically on the badge height, e.g. height 80 and badge 50 give Y = 15.
			Y = (height - badge.Height) * 0.5f;

			badge.Visible = false;

			// Medals go in at index 0, beneath existing children, 9 units from the left edge.
			_goldBadge = new BitmapBase(tle.icon_medal_gold, false, 50f, 50f);
			_goldBadge.X = 9f;
			_goldBadge.Width = badge.Width;
			_goldBadge.Height = badge.Height;
			_goldBadge.Visible = false;
			AddChildAt(_goldBadge, 0);

			_silverBadge = new BitmapBase(tle.icon_medal_silver, false, 50f, 50f);
			_silverBadge.X = 9f;
			_silverBadge.Width = badge.Width;
			_silverBadge.Height = badge.Height;
			_silverBadge.Visible = false;
			AddChildAt(_silverBadge, 0);

			_bronzeBadge = new BitmapBase(tle.icon_medal_bronze, false, 50f, 50f);
			_bronzeBadge.X = 9f;
			_bronzeBadge.Width = badge.Width;
			_bronzeBadge.Height = badge.Height;
			_bronzeBadge.Visible = false;
			AddChildAt(_bronzeBadge, 0);
		}

		public void SetContent(int rank)
		{
			number.AntiSpillType = AntiSpillType.None; 
			// The number is written for every rank, including those that also show a medal.
			number.Text = rank.ToString();

			_goldBadge.Visible = rank == 1;
			_silverBadge.Visible = rank == 2;
			_bronzeBadge.Visible = rank == 3;
		}
	}
}
