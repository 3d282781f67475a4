/*
 * Shows one car's picture, country flag and localized description in a fixed-size panel. The
 * constructor builds the child controls once, and SetContent later sizes and stacks them for a
 * given car: image first, then flag 10 units below it, then text 10 units below the flag. Each
 * placement reads the height computed just before it, so the order of steps in SetContent matters.
 * Show and Hide only toggle visibility.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Game.Data.Cars;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Managers;

using BitmapBase = UserInterface.Controls.BitmapBase;
using TextBase = UserInterface.Controls.TextBase;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;

namespace UserInterface.Menus.CarCenter
{
	internal class CarInfoView : Control, IFastAccess
	{
		private ContainerControl _panel;
		private BitmapBase _carCountry;
		private BitmapBase _carImage;
		private TextBase _carDesc;
		private const float _margins = 60;

        public Car car { get; private set; }

		public CarInfoView(float width, float height)
		{
			AnchorBounds = new Rectangle(0, 0, width, height);

			_panel = new ContainerControl();
            _panel.AnchorBounds = new Rectangle(0, 0, width, height);
			AddChild(_panel);

			// The background is sized to the panel height, and ScaleX copies ScaleY so its aspect
			// ratio holds.
			BitmapBase bg = new BitmapBase(garage.bg_info, false, 50, 50);
			bg.Height = AnchorBounds.Height;
			bg.ScaleX = bg.ScaleY;
			bg.MouseChildren = bg.MouseEnabled = false;
			_panel.AddChild(bg);

			_carImage = new BitmapBase();
			_panel.AddChild(_carImage);

			_carCountry = new BitmapBase();
			_carCountry.X = _margins;
			_panel.AddChild(_carCountry);

			_carDesc = new TextBase();
			_carDesc.Name = "_carDesc";
			// With a width of 600, the text box gets 600 - 120 - 60 = 420 units.
			_carDesc.Width = AnchorBounds.Width - 120 - _margins;
			_carDesc.X = _margins;

			_carDesc.FontName = "rajdhani_semibold";

			_carDesc.Align = TextFormatAlign.Left;
			_carDesc.Text = "CAR NAME";
			_carDesc.Multiline = true;
			_carDesc.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
			_carDesc.FontSize = 30;
			_carDesc.TextColor = 0xB8F1FF;
			_panel.AddChild(_carDesc);
		}

		public void SetContent(Car car)
		{
			var carMake = car.CarMake;

			_carImage.Img = carMake.Img;
			_carImage.Width = AnchorBounds.Width - 260;
			_carImage.ScaleY = _carImage.ScaleX;
			// The image is centred in the width minus 40; at width 600 the image is 340 wide, so X
			// = (600 - 340 - 40) / 2 = 110.
			_carImage.X = (AnchorBounds.Width - _carImage.Width - 40) / 2;
			// The image is lifted one full image height above centre; at height 500 with a
			// 100-tall image, Y = 200 - 100 = 100.
			_carImage.Y = (AnchorBounds.Height - _carImage.Height) / 2 - _carImage.Height;

			_carCountry.Img = carMake.Country;
			_carCountry.Width = 125;
			_carCountry.ScaleY = _carCountry.ScaleX;
			_carCountry.Y = _carImage.Y + _carImage.Height + 10;

			_carDesc.Text = car.Desc.LocString();
			_carDesc.Y = _carCountry.Y + _carCountry.Height + 10;
		}

		public void Show()
		{
		    Visible = true;
		}

		public void Hide()
		{
            Visible = false;
		}
	}
}
