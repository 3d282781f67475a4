/*
 * Builds a fixed 220 by 280 reward tile that shows an icon, a count label, a completion checkmark
 * and a tooltip zone. The constructor runs Init once, which creates and positions every child. One
 * SetContent overload then fills the tile from a racing-progression reward, showing
 * earned/potential, the checkmark and dimming. The other fills it from a token table entry,
 * showing an "X" amount. Both overloads size the icon to the tile, center it vertically, and move
 * the tooltip hit zone over the icon.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Config;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Popups;
using Game.Utils.Extensions;
using Game.Data;
using Game.Data.Generic.Cells;
using Game.Data.Cars;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils.TokenTables;
using UserInterface.Components.Generic;
using Ixtarex.Aspects;


using Ixtarex.Engine;
using UserInterface.Utilities;

namespace UserInterface.Popups.Race.PopupTrialsRewardComp
{
	public class TrialsRewardBox : ContainerControl, IToolTippable
	{ 	
		public IToolTipData TooltipData { get; private set; }
	
		
		// Control vars.
		#pragma warning disable 0169
		private BitmapBase	_glow;
		private BitmapBase	_rewardImage;
		private MediumBlueprint _blueprint;
		private BitmapBase	_checkmark;
		private TextBase	_label;

		private ITokenTableEntry _data;
	
		#pragma warning restore 0169
	
		
		ToolTipHitZone			_hitzone;

		private const float 	_icoMargin = 20;

		public TrialsRewardBox()
		{
			Init();			
		}
		
		public void SetContent(Game.Components.Gameplay.MiniGames.racing.RacingProgression.PotentialReward data)
		{
			_blueprint.SetContent(data.reward);

			// Fills the box width minus both margins (220 - 2*20 = 180), and copying ScaleX into
			// ScaleY keeps the icon's aspect ratio.
			_blueprint.Width = AnchorBounds.Width - _icoMargin * 2;
			_blueprint.ScaleY = _blueprint.ScaleX;
	
			// Centers the scaled icon vertically: Y = 140 - height/2.
			_blueprint.Y = AnchorBounds.Height * 0.5f - _blueprint.Height * 0.5f;

			_label.Text = data.earnedQuantity + "/" + data.potentialQuantity;

			// The reward counts as complete only when every potential unit is earned, so 3/3 shows
			// the checkmark and 2/3 hides it.
			_checkmark.Visible = data.earnedQuantity == data.potentialQuantity;

			// The hit zone copies the icon's final size and position, so the tooltip answers only
			// over the visible icon.
			_hitzone.TooltipData = new TokenToolTipData(data.reward);
			_hitzone.HitzoneWidth = _blueprint.Width;
			_hitzone.HitzoneHeight = _blueprint.Height;
			_hitzone.X = _blueprint.X;
			_hitzone.Y = _blueprint.Y;

			// The else branch restores full opacity, so calling this again on the same box clears
			// dimming left by an earlier complete reward.
			if(_checkmark.Visible)
			{
				_label.Alpha = 0.5f;
				_blueprint.Alpha = 0.5f;	
			}
			else
			{
				_label.Alpha = 1;
				_blueprint.Alpha = 1f;	
			}					
		}

		/// <summary>
		/// This overload leaves the checkmark and alpha as Init or an earlier call set them.
		/// </summary>
		public void SetContent(ITokenTableEntry data)
		{
			_data = data;
			_blueprint.SetContent(data.Token);

			_blueprint.Width = AnchorBounds.Width - _icoMargin * 2;
			_blueprint.ScaleY = _blueprint.ScaleX;
	
			_blueprint.Y = AnchorBounds.Height * 0.5f - _blueprint.Height * 0.5f;

			_label.Text = "X" + data.Amount;

			_hitzone.TooltipData = new TokenToolTipData(data.Token);
			_hitzone.HitzoneWidth = _blueprint.Width;
			_hitzone.HitzoneHeight = _blueprint.Height;
			_hitzone.X = _blueprint.X;
			_hitzone.Y = _blueprint.Y;				
		}

		private void Init()
		{
			// All later positions are derived from this 220x280 rectangle.
			AnchorBounds = new Rectangle(0, 0, 220, 280);
			
			_glow = new BitmapBase();
			_glow.Img = "Menus/assets/png/" + levelup.mfx_glow_levelup;
			// The glow is 40 larger on each axis and centered, so X = 110 - 130 = -20 and it
			// spills 20 past every edge.
			_glow.Width = AnchorBounds.Width + 40;
			_glow.Height = AnchorBounds.Height + 40;
			_glow.X = AnchorBounds.Width * 0.5f - _glow.Width * 0.5f;
			_glow.Y = AnchorBounds.Height * 0.5f - _glow.Height * 0.5f;
			AddChild(_glow);
			_glow.Alpha = 0.9f;
			Colorize.Tint(_glow, 0x96E4F8);

			
			_blueprint = new MediumBlueprint();
			// X is set only here, and SetContent later copies it into the hit zone.
			_blueprint.X = _icoMargin * 2;
			_blueprint.Y = AnchorBounds.Height * 0.5f - _blueprint.AnchorBounds.Height * 0.5f;
			AddChild(_blueprint);

			_checkmark = new BitmapBase();
			_checkmark.Img = "Menus/assets/png/" + common.checkmark;
			_checkmark.Width = 100;
			_checkmark.ScaleY = _checkmark.ScaleX;
			// Pins the 100-wide checkmark to the right edge (X = 120), lifted one margin above the
			// bottom.
			_checkmark.X = AnchorBounds.Width - _checkmark.Width;
			_checkmark.Y = AnchorBounds.Height - _checkmark.Height - _icoMargin;
			AddChild(_checkmark);

			_label = new TextBase();
			_label.Name = "_label";
			_label.FontSize = 40;
			_label.Width = AnchorBounds.Width;
			_label.Height = 50;
			_label.FontName = "rajdhani_semibold";
			_label.TextColor = 0xFFFFFF;
			_label.Align = TextFormatAlign.Center;
			_label.VAlign = TextFormatVAlign.Bottom;
			_label.MouseEnabled = false;
			_label.Text = "sum thangs";
			AddChild(_label);
			// Placed after sizing so the 50-high label sits on the bottom edge at Y = 230.
			_label.Y = AnchorBounds.Height - _label.Height;


			// Starts covering the whole tile until SetContent shrinks it to the icon.
			_hitzone = new ToolTipHitZone(AnchorBounds.Width, AnchorBounds.Height, null, 0);
			AddChild(_hitzone);				
		}
	}
}
