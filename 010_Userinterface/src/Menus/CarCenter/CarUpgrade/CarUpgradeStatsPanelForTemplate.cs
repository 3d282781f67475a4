/*
 * Shows four car stats (acceleration, top speed, grip and braking) as StatsEntry rows in a panel,
 * each measured against the game's total maximum stats. The constructor builds everything in one
 * pass: an optional translucent backdrop, an inner container sized to the panel, the four entries,
 * and then a grid or vertical layout. One SetContent overload shows raw values with a visible
 * difference amount. The other converts values to power rating stats, hides the difference and can
 * refresh one stat alone. SetMaxedMode only hides the difference amounts.
 */
using System;
using Ixtarex.Aspects;
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using DisplayObject = Ixtarex.Engine.UI.Flash.Display.DisplayObject;
using Math = Ixtarex.Engine.GameMath;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
	public class CarUpgradeStatsPanelForTemplate:ContainerControl
	{
		/// <summary>
		/// Holds only the four entries, so the layout arranges them and not the backdrop.
		/// </summary>
		private ContainerControl _statsContainer;
		private StatsEntry _topSpeedEntry;
		private StatsEntry _accelerationEntry;
		private StatsEntry _brakingEntry;
		private StatsEntry _gripEntry;
		/// <summary>
		/// These fields are read only by Init, which runs from the constructor. Field initializers
		/// run before the constructor body and object initializers run after it, so setting _width,
		/// _hasBg, _height or _orientation on a new instance does not change the panel already
		/// built.
		/// </summary>
		public float _width = 450f;
		public bool _hasBg = true;
		public float _height = 305f;
		public StatsEntry TopSpeedEntry
		{
			get => _topSpeedEntry;
		}
		public StatsEntry AccelerationEntry
		{
			get => _accelerationEntry;
		}
		public StatsEntry BrakingEntry
		{
			get => _brakingEntry;
		}
		public StatsEntry GripEntry
		{
			get => _gripEntry;
		}
		
		public CarStatsOrientation _orientation = CarStatsOrientation.Vertical;
		
		public enum CarStatsOrientation
		{
			Grid,
			Vertical
		}
		
		public CarUpgradeStatsPanelForTemplate()
		{
			Init();
		}

		/// <summary>
		/// Shows raw stats with their change. Each value, difference and maximum is rounded to an
		/// int before it reaches the entry. Unlike the other overload, the maximum here is the raw
		/// total maximum and is not converted to power rating.
		/// </summary>
		public void SetContent(CarStats data, ICarStats diff, bool animated = false)
		{
			// The difference labels are switched back on here because the other overload and
			// SetMaxedMode hide them.
			_accelerationEntry.AddedAmount.Visible = true;
			_topSpeedEntry.AddedAmount.Visible = true;
			_brakingEntry.AddedAmount.Visible = true;
			_gripEntry.AddedAmount.Visible = true;

			var totalMaxStats = Car.GetTotalMaxStats();
			
			_accelerationEntry.SetContent((int) Math.Round(data.Acceleration), (int) Math.Round(diff.Acceleration),
				(int) Math.Round(totalMaxStats.Acceleration), animated);
			_topSpeedEntry.SetContent((int) Math.Round(data.TopSpeed), (int) Math.Round(diff.TopSpeed),
				(int) Math.Round(totalMaxStats.TopSpeed), animated);
			_brakingEntry.SetContent((int) Math.Round(data.Braking), (int) Math.Round(diff.Braking),
				(int) Math.Round(totalMaxStats.Braking), animated);
			_gripEntry.SetContent((int) Math.Round(data.Grip), (int) Math.Round(diff.Grip),
				(int) Math.Round(totalMaxStats.Grip), animated);
		}
		
		/// <summary>
		/// A statsIndex of -1 refreshes all four entries. The values 0 to 3 refresh only
		/// acceleration, top speed, grip or braking, which is the order Init creates them in. Any
		/// other value updates no entry but still hides every difference label.
		/// </summary>
		public void SetContent(CarStats data, bool animated = false, bool withVfx = false, int statsIndex = -1)
		{
			// Current and maximum both go through ToPowerRatingStats, so each entry compares
			// values on the same scale.
			var max = Car.GetTotalMaxStats().ToPowerRatingStats();
			var cur = data.ToPowerRatingStats();

			_accelerationEntry.AddedAmount.Visible = false;
			_topSpeedEntry.AddedAmount.Visible = false;
			_brakingEntry.AddedAmount.Visible = false;
			_gripEntry.AddedAmount.Visible = false;

			if (statsIndex == -1)
			{
				// The difference is passed as 0 because this overload has no diff to show.
				_accelerationEntry.SetContent((int) Math.Round(cur.Acceleration), 0, (int) Math.Round(max.Acceleration),
					animated, withVfx);
				_topSpeedEntry.SetContent((int) Math.Round(cur.TopSpeed), 0, (int) Math.Round(max.TopSpeed), animated,
					withVfx);
				_brakingEntry.SetContent((int) Math.Round(cur.Braking), 0, (int) Math.Round(max.Braking), animated,
					withVfx);
				_gripEntry.SetContent((int) Math.Round(cur.Grip), 0, (int) Math.Round(max.Grip), animated, withVfx);
			}
			else
			{
				switch (statsIndex)
				{
					case 0:
						_accelerationEntry.SetContent((int) Math.Round(cur.Acceleration), 0,
							(int) Math.Round(max.Acceleration), animated, withVfx);
						break;
					case 1:
						_topSpeedEntry.SetContent((int) Math.Round(cur.TopSpeed), 0, (int) Math.Round(max.TopSpeed),
							animated, withVfx);
						break;
					case 2:
						_gripEntry.SetContent((int) Math.Round(cur.Grip), 0, (int) Math.Round(max.Grip), animated,
							withVfx);
						break;
					case 3:
						_brakingEntry.SetContent((int) Math.Round(cur.Braking), 0, (int) Math.Round(max.Braking),
							animated, withVfx);
						break;
				}
			}
		}
		
		/// <summary>
		/// Hides the difference labels and leaves the shown values unchanged.
		/// </summary>
		public void SetMaxedMode()
		{
			_accelerationEntry.AddedAmount.Visible = false;
			_topSpeedEntry.AddedAmount.Visible = false;
			_brakingEntry.AddedAmount.Visible = false;
			_gripEntry.AddedAmount.Visible = false;
		}

		private void Init()
		{
			AnchorBounds = new Rectangle(0, 0, _width, _height);
			
			if (_hasBg)
			{
				// The backdrop is 80 wider and 65 taller than the panel and is placed at -40,-40.
				// With the defaults it spans -40 to 490 across and -40 to 330 down, which gives a
				// margin of 40 on the left, top and right and 25 below.
				RectangleSprite bg = new RectangleSprite(new Rectangle(0, 0, _width + 80, _height + 65), Color32.Black, Color32.Black, 1, -1, -1);
				bg.X = bg.Y = -40;
				bg.Alpha = 0.45f;
				AddChild(bg);
			}
			
			_statsContainer = new ContainerControl();
			// Copied from the AnchorBounds set just above, so the inner container matches the
			// panel and not the larger backdrop.
			_statsContainer.AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, AnchorBounds.Height);
			AddChild(_statsContainer);
			
			// Entries are added in the order acceleration, top speed, grip, braking, and the
			// statsIndex cases in SetContent follow that order.
			_accelerationEntry = new StatsEntry(Game.Utils.LocStringExtensions.LocString("menu.ACCELERATION"), true);
			_statsContainer.AddChild(_accelerationEntry);
			
			_topSpeedEntry = new StatsEntry(Game.Utils.LocStringExtensions.LocString("menu.TOP_SPEED"), true);
			_statsContainer.AddChild(_topSpeedEntry);
			
			_gripEntry = new StatsEntry(Game.Utils.LocStringExtensions.LocString("menu.GRIP"), true);
			_statsContainer.AddChild(_gripEntry);
			
			_brakingEntry = new StatsEntry(Game.Utils.LocStringExtensions.LocString("menu.BRAKING"), true);
			_statsContainer.AddChild(_brakingEntry);
			
			// The layout is computed once, after all four entries exist. This class never calls
			// UpdateLayout again.
			switch (_orientation)
			{
				case CarStatsOrientation.Grid:
					GridLayout layout = new GridLayout();
					layout.HAnchor = HorizontalAnchor.Center;
					layout.VAnchor = VerticalAnchor.Center;
					layout.Container = _statsContainer;
					layout.CellHeight = 0.5f;
					layout.CellWidth = 0.5f;
					layout.HSpacing = 50;
					layout.VSpacing = 30;
					layout.UpdateLayout();
					break;
				case CarStatsOrientation.Vertical:
					VerticalLayout _layout = new VerticalLayout();
					_layout.HAnchor = HorizontalAnchor.Center;
					_layout.VAnchor = VerticalAnchor.Center;
					_layout.Container = _statsContainer;
					_layout.VSpacing = 30;
					_layout.UpdateLayout();
					break;
			}
		}
	}
}
