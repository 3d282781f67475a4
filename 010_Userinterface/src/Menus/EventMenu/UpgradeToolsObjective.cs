/*
 * Fills an objective panel built from the referenced UI template with a token icon, tooltip,
 * amount text and a minutes-style timer. The template may omit any of these parts, so each
 * property is checked for null and skipped when absent. Only the first entry of the reward table
 * is shown. The objective time is given in seconds and converted through Time.FromSeconds before
 * formatting.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils.TokenTables;
using System.ComponentModel;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;

namespace UserInterface.Menus.EventMenu
{
    /// <summary>
    /// Asset: Menus/UITemplates/menu/event_menu/upgrade_tools_objective.ui
    /// </summary>
    [UIAsset("Menus/UITemplates/menu/event_menu/upgrade_tools_objective.ui")]	
	[FastAccess]
	[FastToken("TokenImage")]
	[FastToken("TokenAmount")]
	[FastToken("ObjectiveText")]
	[FastToken("Tooltip")]
	public class UpgradeToolsObjective : ContainerControl
	{
			#region Public Properties
	
		[Category("Sprites")]
		[FastToken(1)]
		public ImageSprite TokenImage { get; set; }
		[Category("Sprites")]
		[FastToken(2)]
		public TextBase TokenAmount { get; set; }
		[Category("Sprites")]
		[FastToken(3)]
		public TextBase ObjectiveText { get; set; }
		[Category("Sprites")]
		[FastToken(4)]
		public ToolTipHitZone Tooltip { get; set; }
		#endregion
		
		public void SetContent(BaseTokenTable reward, float objectiveTime)
		{
			// Every branch reads reward[0], so the table needs at least one entry even when only
			// some parts are present.
			if (TokenImage != null)
				TokenImage.Path = MenuUtils.GetTokenImage(reward[0].Token);
			if (Tooltip != null)
				Tooltip.TooltipData = MenuUtils.GetTokenTooltip(reward[0].Token, true, false, false);
			if (TokenAmount != null)
				TokenAmount.Text = string.Format("x{0}", reward[0].Amount);
			if (ObjectiveText != null)
				ObjectiveText.Text = TextUtilities.GetMachineTimer(Time.FromSeconds(objectiveTime), TextUtilities.TimeType.Minutes);
		}
	}
}
