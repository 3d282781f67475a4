/*
 * A panel 600 wide that shows a car's make logo, stats, make country image and description over a
 * tinted, 0.7-alpha background, with a checkbox for whether the car is allowed in traffic. Init
 * builds the children once. SetContent fills them from a car and make, then AlignAssets stacks
 * them vertically and resizes the panel's height to fit. Tapping the checkbox flips it and writes
 * the new state to the stage world's layout for the car stored by the last SetContent call, so
 * SetContent must run before any tap.
 */
using Game.Data.Cars;
using CheckBox = UserInterface.Components.Generic.CheckBox;
using Game.Utils;
using Game.Utils.Extensions;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Popups.CarUnlock;
using UserInterface.Utilities;
using CarStats = UserInterface.Popups.CarUnlock.CarStats;

namespace UserInterface.Menus.CarCenter
{
	public class CarProjectStatsPanel : ContainerControl
	{
		private NineSliceSprite _bg;

		private CheckBox _checkbox;

		private TextBase _checkboxLabel;

		private BitmapBase _makeLogo;

		private BitmapBase _makeCountry;

		private TextBase _carDesc;

		private Car _currentCar;

		private CarStats _stats;

		public CarProjectStatsPanel()
		{
			Init();
		}

		/// <summary>
		/// Reads and writes through base.Stage, so the panel must already be on a stage. Any
		/// running stats animation is stopped before the new car is loaded. AlignAssets runs last
		/// because the logo's size depends on the new image.
		/// </summary>
		public void SetContent(Car car, CarMake make)
		{
			_currentCar = car;
			_makeCountry.Img = make.Country;
			_makeLogo.Img = make.Img;
			_carDesc.Text = car.Desc.LocString();
			_stats.StopAnim();
			_stats.SetContent(car, 1, 100f);
			_checkbox.Checked = base.Stage.World.GetLayout().IsAllowedVehicle(car);
			AlignAssets();
		}

		private void Init()
		{
			base.AnchorBounds = new Rectangle(0f, 0f, 600f, 800f);
			_bg = new NineSliceSprite("Menus/assets/png/" + Assets.common.panel_bg, base.AnchorBounds.Width, base.AnchorBounds.Height, 5f, 5f, 5f, 5f);
			_bg.MouseEnabled = false;
			Colorize.Tint(_bg, 0u, 1f);
			_bg.Alpha = 0.7f;
			AddChild(_bg);
			_checkboxLabel = new TextBase();
			_checkboxLabel.FontName = "rajdhani_semibold";
			_checkboxLabel.Align = TextFormatAlign.Left;
			_checkboxLabel.AntiSpillType = AntiSpillType.None;
			_checkboxLabel.TextColor = 16777215u;
			_checkboxLabel.FontSize = 30;
			_checkboxLabel.Multiline = true;
			_checkboxLabel.MouseEnabled = false;
			_checkboxLabel.Width = base.AnchorBounds.Width - 70f;
			_checkboxLabel.X = 15f;
			_checkboxLabel.Y = 5f;
			AddChild(_checkboxLabel);
			_checkboxLabel.Text = "menu.IN_TRAFFIC".LocString();
			_checkbox = new CheckBox(Assets.specializations.square_incomplete, Assets.specializations.square_completed);
			AddChild(_checkbox);
			_checkbox.X = 20f;
			// The label text is set above because TextHeight is measured from it; the checkbox
			// sits 10 below the label's text.
			_checkbox.Y = _checkboxLabel.Y + _checkboxLabel.TextHeight + 10f;
			_checkbox.CheckedAsset.X = -6f;
			_checkbox.CheckedAsset.Y = -6f;
			_checkbox.TouchTap += SetAllowedVehicle;
			_makeLogo = new BitmapBase();
			AddChild(_makeLogo);
			_stats = new CarStats(base.AnchorBounds.Width - 70f, 350f);
			AddChild(_stats);
			// Taps on the stats area are not handled by the stats control or its children.
			_stats.MouseChildren = (_stats.MouseEnabled = false);
			_makeCountry = new BitmapBase();
			AddChild(_makeCountry);
			_carDesc = new TextBase();
			_carDesc.FontName = "rajdhani_semibold";
			_carDesc.Align = TextFormatAlign.Left;
			_carDesc.AntiSpillType = AntiSpillType.None;
			_carDesc.TextColor = 16777215u;
			_carDesc.FontSize = 30;
			_carDesc.Multiline = true;
			_carDesc.MouseEnabled = false;
			_carDesc.Width = base.AnchorBounds.Width - 70f;
			AddChild(_carDesc);
			// SetContent overwrites this with the car's localized description.
			_carDesc.Text = "THIS IS TEXT YES";
		}

		private void SetAllowedVehicle(object sender, TouchEventArgs touchEvent)
		{
			// The handler flips the checked state itself, then passes the new value to
			// AllowVehicle for _currentCar.
			_checkbox.Checked = !_checkbox.Checked;
			base.Stage.World.GetLayout().AllowVehicle(_currentCar, _checkbox.Checked);
		}

		private void AlignAssets()
		{
			// Each element is placed below the previous one. With a 100-high logo, the stats sit
			// at 15+100+10=125. With a stats height of 350, the country image sits at 525, and
			// with a square 100-wide image the description starts at 635.
			int leftMargin = 35;
			ScaleMake();
			_makeLogo.X = base.AnchorBounds.Width / 2f - _makeLogo.Width / 2f;
			_makeLogo.Y = 15f;
			_stats.X = leftMargin;
			_stats.Y = _makeLogo.Y + _makeLogo.Height + 10f;
			_makeCountry.Width = 100f;
			// Copying the scale keeps the country image's aspect ratio after the width is fixed at
			// 100.
			_makeCountry.ScaleY = _makeCountry.ScaleX;
			_makeCountry.X = leftMargin;
			_makeCountry.Y = _stats.Y + _stats.AnchorBounds.Height + 50f;
			_carDesc.X = leftMargin;
			_carDesc.Y = _makeCountry.Y + _makeCountry.Height + 10f;
			_bg.Height = _carDesc.Y + _carDesc.TextHeight + 35f;
			base.AnchorBounds = new Rectangle(0f, 0f, _bg.Width, _bg.Height);
		}

		/// <summary>
		/// For a wide logo, the height goes to 250 first. A 400x200 logo becomes 500 wide, which is
		/// over 250, so it is then narrowed to 225 and ends 112.5 high. A square or tall logo gets
		/// width 250 instead.
		/// </summary>
		private void ScaleMake()
		{
			if (_makeLogo.Width > _makeLogo.Height)
			{
				_makeLogo.Height = 250f;
				_makeLogo.ScaleX = _makeLogo.ScaleY;
				if (_makeLogo.Width > 250f)
				{
					_makeLogo.Width = 225f;
					_makeLogo.ScaleY = _makeLogo.ScaleX;
				}
			}
			else
			{
				_makeLogo.Width = 250f;
				_makeLogo.ScaleY = _makeLogo.ScaleX;
			}
		}
	}
}
