/*
 * Fills a reward-token badge with the token's image, an "X" followed by the localized quantity,
 * and a token tooltip, all through MenuUtils helpers. Any part the template does not provide is
 * skipped.
 */
using System.ComponentModel;
using Game.Data.SemEvents;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using Game.Utils;
using Ixtarex.Aspects;

namespace UserInterface.Menus.EventMenu
{
	[Audited]
	[UIAsset("Menus/UITemplates/menu/event_menu/leaderboard_token_display.ui")]
	public class LeaderboardTokenDisplay : ContainerControl
	{
		[Category("Sprites")]
		public ImageSprite Image { get; set; }

		[Category("Sprites")]
		public TextBase Amount { get; set; }

		[Category("Sprites")]
		public ToolTipHitZone Tooltip { get; set; }

		public void SetContent(ScaledReward reward)
		{
			if (Image != null)
				Image.Path = MenuUtils.GetTokenImage(reward.token);
			// The amount reads as "X" followed by the localized form of the quantity, for example
			// X5 for a quantity of 5.
			if (Amount != null)
				Amount.Text = "X" + reward.Quantity.LocNumber();
			if (Tooltip != null)
				Tooltip.TooltipData = MenuUtils.GetTokenTooltip(reward.token, true, false, false);
		}
	}
}
