/*
 * Builds a panel that summarizes a race campaign. A left-hand text column shows the car make, car
 * name, completion percent and a localized caption. On the right is a row of TrialsRewardBox tiles
 * for the campaign's first chapter. The static width must be set before construction, because Init
 * reads it into AnchorBounds, and SetContent reads it again to cap the row. SetContent looks up
 * the player's car and make, gets the chapter's rewards from the world's racing progression, and
 * rebuilds the tiles. It also sums earned and potential quantities into the percent and scales the
 * row to fit beside the text.
 */
using System.Collections.Generic;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using Game.Data;
using Game.Components.Gameplay.MiniGames.racing;
using Game.Utils;
using Game.Utils.Extensions;
using Game.Data;
using Game.Data.Generic.Cells;
using Game.Data.Cars;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Components.Info;
using UserInterface.Config;
using UserInterface.Controls;
using Ixtarex.Engine.UI.Layout;
using System.Linq;
using Ixtarex.Aspects;

namespace UserInterface.Popups.Race.PopupTrialsRewardComp
{
	public class TrialsRewardsView : ContainerControl
	{
		/// <summary>
		/// Shared by every instance, so changing it affects panels built or refreshed afterwards.
		/// </summary>
		public static float width;

		#pragma warning disable 0169
		RectangleSprite 	_bg;
		TextBase 			_makeName;
		TextBase 			_carName;
		TextBase 			_pcentCompletion;
		TextBase			_rewardsCollectedLabel;
		List<TrialsRewardBox>
							_rewardsList;
		ContainerControl 	_rewardsContainer;
		HorizontalLayout	_rewardsLayout;
		#pragma warning restore 0169

		private RaceCampaign _data;

		/// <summary>
		/// Serves three roles: the width of every text field, the panel height in Init, and the
		/// space reserved on the left when the reward row is capped.
		/// </summary>
		const float _textWidth = 300;

		public TrialsRewardsView()
		{
			Init();
		}

		public void SetContent(RaceCampaign data)
		{
			this._data = data;

			// Only the first chapter's rewards are shown.
			var chapter = data.ChaptersList[0];

			var playerCar = Cars.Table.Where(c => c.Id == data.PlayerCarID).FirstOrDefault();

			// The make is found by matching the car's brand id against the car makes table.
			var playerCarmake = CarMakes.Table.Where(cm => cm.Id == playerCar.BrandID.Data.Id).FirstOrDefault();
			_carName.Text = playerCar.ShortName.LocString().ToLocalUpper();
			_makeName.Text = playerCarmake.NameCaps.LocString();

			var rp = Game.GameDll.World.GetRacingProgression();

			var reward = rp.GetAllBlueprintForChapter(chapter);

			// Clears the tiles from any earlier call, so refreshing the panel does not stack a
			// second row.
			_rewardsContainer.RemoveAllChildren();

			var total = 0;
			var total2 = 0;

			for (int i = 0; i < reward.Count; i++)
			{
				TrialsRewardBox _button = new TrialsRewardBox();
				// Tiles sit edge to edge by their own 220 width: tile 2 starts at 440, and three
				// tiles span 660.
				_button.X = _button.AnchorBounds.Width * i;
				_rewardsContainer.AddChild(_button);
				_button.SetContent(reward[i]);

				total += reward[i].potentialQuantity;
				total2 += reward[i].earnedQuantity;
			}
			
			// Integer truncation makes 5 earned of 8 potential (62.5) show as "62%". A zero total
			// shows "0%" instead of dividing by zero.
			_pcentCompletion.Text = (total > 0 ? (int)(((float)total2 / (float)total) * 100) : 0) + "%";

			// Resets the scale first, so Width measures the row's natural size rather than a
			// shrink left by an earlier call.
			_rewardsContainer.ScaleY = _rewardsContainer.ScaleX = 1;
			// With width 1200 the limit is 900, so a 1100-wide row is set to 900 and its height
			// scaled by the same factor (about 0.82).
			if(_rewardsContainer.Width > width - _textWidth)
			{
				_rewardsContainer.Width = width - _textWidth;
				_rewardsContainer.ScaleY = _rewardsContainer.ScaleX;
			}
			
			// Right-aligns the row with a 10-pixel gap and centers it vertically using its scaled
			// size.
			_rewardsContainer.X = AnchorBounds.Width - _rewardsContainer.Width - 10;
			_rewardsContainer.Y = AnchorBounds.Height * 0.5f - _rewardsContainer.Height * 0.5f;
		}
		
		private void Init()
		{
			AnchorBounds = new Rectangle(0, 0, width, _textWidth);
			
			// A half-transparent black backdrop spanning the whole panel.
			_bg = new RectangleSprite(AnchorBounds, Color32.Black, Color32.Black); 
			_bg.Alpha = 0.5f;
			AddChild(_bg);

			int	posX = 0x23;

			_makeName = new TextBase();
			_makeName.Name = "_makeName";
			_makeName.FontSize = 45;
			_makeName.Width = _textWidth;
			_makeName.Height = 55;
			_makeName.FontName = "Raleway_SemiBoldItalic";
			_makeName.TextColor = 0xFFFFFF;
			_makeName.Align = TextFormatAlign.Left;
			_makeName.VAlign = TextFormatVAlign.Bottom;
			_makeName.MouseEnabled = false;
			_makeName.Text = "FLY MAKE";
			AddChild(_makeName);
			// The make line sits 5 pixels right of the other text lines.
			_makeName.X = posX + 5;
			_makeName.Y = 20;

			_carName = new TextBase();
			_carName.Name = "_carName";
			_carName.FontSize = 50;
			_carName.Width = _textWidth;
			_carName.Height = 60;
			_carName.FontName = "Raleway_SemiBoldItalic";
			_carName.TextColor = 0xFFFFFF;
			_carName.Align = TextFormatAlign.Left;
			_carName.VAlign = TextFormatVAlign.Bottom;
			_carName.MouseEnabled = false;
			_carName.Text = "FLY CAR";
			AddChild(_carName);
			_carName.X = posX;
			// Each line's Y comes from the line above plus its TextHeight, so the lines must be
			// created in this order. This one overlaps the make by 5.
			_carName.Y = _makeName.Y + _makeName.TextHeight - 5;

			_pcentCompletion = new TextBase();
			_pcentCompletion.Name = "_pcentCompletion";
			_pcentCompletion.FontSize = 50;
			_pcentCompletion.Width = _textWidth;
			_pcentCompletion.Height = 60;
			_pcentCompletion.FontName = "rajdhani_semibold";
			_pcentCompletion.TextColor = 0xFFFFFF;
			_pcentCompletion.Filters = TextColors.BlueShadow;
			_pcentCompletion.Align = TextFormatAlign.Left;
			_pcentCompletion.VAlign = TextFormatVAlign.Bottom;
			_pcentCompletion.MouseEnabled = false;
			_pcentCompletion.Text = "90%";
			AddChild(_pcentCompletion);
			_pcentCompletion.X = posX;
			_pcentCompletion.Y = _carName.Y + _carName.TextHeight + 20;

			_rewardsCollectedLabel = new TextBase();
			_rewardsCollectedLabel.Name = "_rewardsCollectedLabel";
			_rewardsCollectedLabel.FontSize = 40;
			_rewardsCollectedLabel.Width = _textWidth;
			_rewardsCollectedLabel.Height = 50;
			_rewardsCollectedLabel.FontName = "rajdhani_semibold";
			_rewardsCollectedLabel.TextColor = 0xFFFFFF;
			_rewardsCollectedLabel.Align = TextFormatAlign.Left;
			_rewardsCollectedLabel.VAlign = TextFormatVAlign.Bottom;
			_rewardsCollectedLabel.MouseEnabled = false;
			// This caption is localized once here and is not changed by SetContent.
			_rewardsCollectedLabel.Text = "menu.REWARDS_COLLECTED".LocString();
			AddChild(_rewardsCollectedLabel);
			_rewardsCollectedLabel.X = posX;
			_rewardsCollectedLabel.Y = _pcentCompletion.Y + _pcentCompletion.TextHeight + 15;

			CreateRewardsContainer();
		}

		/// <summary>
		/// Creates the empty row holder that SetContent fills. It is added after the text fields,
		/// as the panel's last child.
		/// </summary>
		void CreateRewardsContainer()
		{
			_rewardsList = new List<TrialsRewardBox>();

			// Rewards Blueprints panel.
			_rewardsContainer = new ContainerControl();
			AddChild(_rewardsContainer);
		}
	}
}
