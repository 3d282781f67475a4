/*
 * Shows four car stats (acceleration, top speed, grip and braking) as StatsEntry children of an
 * inner container, each measured against the game's total maximum stats. The constructor stores
 * the size, orientation and background choice, then builds the whole panel in Init, so those
 * fields must be set before Init runs. One SetContent overload shows raw stats with a visible
 * per-stat difference. The other converts both the stats and the maximum to power-rating stats,
 * hides the difference labels, and can refresh a single entry. SetMaxedMode only hides the
 * difference labels and leaves the values as they are.
 */
using Game.Data.Cars;
using Game.Data.Cars.Extensions;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;

namespace UserInterface.Menus.CarCenter.CarUpgrade
{
	public class CarUpgradeStatsPanel : ContainerControl
	{
		private ContainerControl _statsContainer;

		private StatsEntry _topSpeedEntry;

		private StatsEntry _accelerationEntry;

		private StatsEntry _brakingEntry;

		private StatsEntry _gripEntry;

		public StatsEntry TopSpeedEntry => _topSpeedEntry;

		public StatsEntry AccelerationEntry => _accelerationEntry;

		public StatsEntry BrakingEntry => _brakingEntry;

		public StatsEntry GripEntry => _gripEntry;

		public float _width;

		public bool _hasBg;

		public float _height;

		public CarStatsOrientation _orientation;

		/// <summary>
		/// Defaults give a 900 by 350 grid panel with a backdrop.
		/// </summary>
		public CarUpgradeStatsPanel(CarStatsOrientation orientation = CarStatsOrientation.Grid, float width = 900f, float height = 350f, bool hasBg = true)
		{
			_width = width;
			_height = height;
			_orientation = orientation;
			_hasBg = hasBg;
			Init();
		}

		/// <summary>
		/// Uses raw stat values, not power-rating ones, and shows the added amount from diff beside
		/// each entry. Every value is rounded before the cast to int.
		/// </summary>
		public void SetContent(CarStats data, ICarStats diff, bool animated = false)
		{
			_accelerationEntry.AddedAmount.Visible = true;
			_topSpeedEntry.AddedAmount.Visible = true;
			_brakingEntry.AddedAmount.Visible = true;
			_gripEntry.AddedAmount.Visible = true;
			// Fetched on each call and passed as the upper bound of every entry.
			CarStats totalMaxStats = Car.GetTotalMaxStats();
			_accelerationEntry.SetContent((int)GameMath.Round(data.Acceleration), (int)GameMath.Round(diff.Acceleration), (int)GameMath.Round(totalMaxStats.Acceleration), animated);
			_topSpeedEntry.SetContent((int)GameMath.Round(data.TopSpeed), (int)GameMath.Round(diff.TopSpeed), (int)GameMath.Round(totalMaxStats.TopSpeed), animated);
			_brakingEntry.SetContent((int)GameMath.Round(data.Braking), (int)GameMath.Round(diff.Braking), (int)GameMath.Round(totalMaxStats.Braking), animated);
			_gripEntry.SetContent((int)GameMath.Round(data.Grip), (int)GameMath.Round(diff.Grip), (int)GameMath.Round(totalMaxStats.Grip), animated);
		}

		/// <summary>
		/// With statsIndex -1 all four entries are refreshed. With 0 to 3 only one entry is
		/// refreshed, and any other value changes no entry.
		/// </summary>
		public void SetContent(CarStats data, bool animated = false, bool withVfx = false, int statsIndex = -1)
		{
			// The maximum is converted the same way as data, so each value and its bound share one
			// scale.
			ICarStats totalMaxStats = Car.GetTotalMaxStats().ToPowerRatingStats();
			ICarStats iCarStats = data.ToPowerRatingStats();
			_accelerationEntry.AddedAmount.Visible = false;
			_topSpeedEntry.AddedAmount.Visible = false;
			_brakingEntry.AddedAmount.Visible = false;
			_gripEntry.AddedAmount.Visible = false;
			if (statsIndex == -1)
			{
				_accelerationEntry.SetContent((int)GameMath.Round(iCarStats.Acceleration), 0, (int)GameMath.Round(totalMaxStats.Acceleration), animated, withVfx);
				_topSpeedEntry.SetContent((int)GameMath.Round(iCarStats.TopSpeed), 0, (int)GameMath.Round(totalMaxStats.TopSpeed), animated, withVfx);
				_brakingEntry.SetContent((int)GameMath.Round(iCarStats.Braking), 0, (int)GameMath.Round(totalMaxStats.Braking), animated, withVfx);
				_gripEntry.SetContent((int)GameMath.Round(iCarStats.Grip), 0, (int)GameMath.Round(totalMaxStats.Grip), animated, withVfx);
			}
			else
			{
				// The index order is acceleration, top speed, grip, braking, which matches the
				// order the entries are added in Init rather than the order of the block above.
				switch (statsIndex)
				{
				case 0:
					_accelerationEntry.SetContent((int)GameMath.Round(iCarStats.Acceleration), 0, (int)GameMath.Round(totalMaxStats.Acceleration), animated, withVfx);
					break;
				case 1:
					_topSpeedEntry.SetContent((int)GameMath.Round(iCarStats.TopSpeed), 0, (int)GameMath.Round(totalMaxStats.TopSpeed), animated, withVfx);
					break;
				case 2:
					_gripEntry.SetContent((int)GameMath.Round(iCarStats.Grip), 0, (int)GameMath.Round(totalMaxStats.Grip), animated, withVfx);
					break;
				case 3:
					_brakingEntry.SetContent((int)GameMath.Round(iCarStats.Braking), 0, (int)GameMath.Round(totalMaxStats.Braking), animated, withVfx);
					break;
				}
			}
		}

		public void SetMaxedMode()
		{
			_accelerationEntry.AddedAmount.Visible = false;
			_topSpeedEntry.AddedAmount.Visible = false;
			_brakingEntry.AddedAmount.Visible = false;
			_gripEntry.AddedAmount.Visible = false;
		}

		private void Init()
		{
			// Set first because the inner container copies these bounds below.
			base.AnchorBounds = new Rectangle(0f, 0f, _width, _height);
			if (_hasBg)
			{
				// The backdrop is 80 wider and 65 taller, then shifted by -40. For the default 900
				// by 350 it spans x from -40 to 940 and y from -40 to 375, so it overhangs by 40
				// on the left, right and top but by only 25 below.
				RectangleSprite backdrop = new RectangleSprite(new Rectangle(0f, 0f, _width + 80f, _height + 65f), Color32.Black);
				backdrop.X = (backdrop.Y = -40f);
				backdrop.Alpha = 0.45f;
				AddChild(backdrop);
			}
			_statsContainer = new ContainerControl();
			_statsContainer.AnchorBounds = new Rectangle(0f, 0f, base.AnchorBounds.Width, base.AnchorBounds.Height);
			AddChild(_statsContainer);
			// The order in which children are added sets their order in the layout.
			_accelerationEntry = new StatsEntry("menu.ACCELERATION".LocString());
			_statsContainer.AddChild(_accelerationEntry);
			_topSpeedEntry = new StatsEntry("menu.TOP_SPEED".LocString());
			_statsContainer.AddChild(_topSpeedEntry);
			_gripEntry = new StatsEntry("menu.GRIP".LocString());
			_statsContainer.AddChild(_gripEntry);
			_brakingEntry = new StatsEntry("menu.BRAKING".LocString());
			_statsContainer.AddChild(_brakingEntry);
			// An orientation outside the two cases creates no layout, so the entries keep their
			// default positions.
			switch (_orientation)
			{
			case CarStatsOrientation.Grid:
			{
				GridLayout gridLayout = new GridLayout();
				gridLayout.HAnchor = HorizontalAnchor.Center;
				gridLayout.VAnchor = VerticalAnchor.Center;
				gridLayout.Container = _statsContainer;
				gridLayout.CellHeight = 0.5f;
				gridLayout.CellWidth = 0.5f;
				gridLayout.HSpacing = 50f;
				gridLayout.VSpacing = 30f;
				// Runs once, after all four entries have been added.
				gridLayout.UpdateLayout();
				break;
			}
			case CarStatsOrientation.Vertical:
			{
				VerticalLayout verticalLayout = new VerticalLayout();
				verticalLayout.HAnchor = HorizontalAnchor.Center;
				verticalLayout.VAnchor = VerticalAnchor.Center;
				verticalLayout.Container = _statsContainer;
				verticalLayout.VSpacing = 30f;
				verticalLayout.UpdateLayout();
				break;
			}
			}
		}

		public enum CarStatsOrientation
		{
			Grid,
			Vertical
		}
	}
}
