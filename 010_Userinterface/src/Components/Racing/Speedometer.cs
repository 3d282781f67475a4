/*
 * A non-interactive racing gauge that shows speed, RPM and gear as stacked centred text over a
 * background image, with two circular bars for speed and RPM. Init builds every child control when
 * AddedToStage fires. The RPM, Gear, Speed and SpeedText setters write to those children, so they
 * must not be called before the control is on stage. The max properties only store values, and
 * each value setter reads its max at call time, so the maxima should be set first.
 */
using System;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Flash.Geom;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Config;
using Ixtarex.Aspects;
using Game.Utils;

namespace UserInterface.Components.Racing
{
	public class Speedometer : ContainerControl
	{
		private float							_maxSpeed;
		private float							_maxRPM;
		private float							_rpm;
		private float							_maxgear;
		private float							_gear;
		private float							_speed;
		private string							_speedText;

		TextBase								_speedValue;
		TextBase								_rpmValue;
		TextBase								_gearValue;

		BitmapBase								_speedometerBG;

		Sprite									_fakeBG;

		CircularSlider							_speedBar;
		CircularSlider							_rpmBar;

		public Speedometer()
		{
			this.AddedToStage += Init;
			this.MouseChildren = this.MouseEnabled = false;
		}

        public float MaxSpeed
        {
            get
            {
                return _maxSpeed;
            }
            set
            {
               _maxSpeed = value;
            }
        }
        public float MaxRPM
		{
			get
			{
				return _maxRPM;
			}
			set
			{
                _maxRPM = value;
			}
		}

		public float RPM
		{
			get
			{
				return _rpm;
			}
			set
			{
                _rpm = value;
				// The bar takes a fraction: RPM 4000 with MaxRPM 8000 gives 0.5. Float division
				// means a MaxRPM of 0 yields Infinity or NaN, not an exception.
				_rpmBar.value = _rpm / _maxRPM;
				_rpmValue.Text = string.Format("RPM : {0}/{1}", _rpm, MaxRPM);
            }
		}

		public void UpdateColors(int RpmState)
		{
			// A state of 0 restores the colour Init assigns, a negative state gives 0x00FF00, and
			// a positive one gives 0xFF0000.
			_rpmValue.TextColor = (uint)((RpmState == 0) ? (uint)0xB8F1FF : ((RpmState < 0) ? (uint)0x00FF00 : (uint)0xFF0000));
		}

		public float MaxGear
		{
			get
			{
				return _maxgear;
			}
			set
			{
                _maxgear = value;
			}
		}

		public float Gear
		{
			get
			{
				return _gear;
			}
			set
			{
                _gear = value;
				// Gear 0 is shown as "N", so Gear 0 with MaxGear 6 reads "Gear : N/6". Other gears
				// print their float value, as in "Gear : 3/6".
				_gearValue.Text = string.Format("Gear : {0}/{1}", _gear == 0 ? "N" : _gear.ToString(), MaxGear);
            }
		}

		public float Speed
		{
			get 
			{
				return _speed; 
			}
			set 
			{
                _speed = value;
                // Routing through SpeedText appends the unit label. Speed 60 with max 120 shows
                // "60/120" and sets the bar to 0.5.
                SpeedText = string.Format("{0}/{1}", _speed, _maxSpeed);

				_speedBar.value = _speed / _maxSpeed;
			}
		}

		public string SpeedText
		{
			get 
			{
				return _speedText; 
			}
			set 
			{
				_speedText = value;
				// The unit text comes from the localisation key through LocString and is wrapped
				// in a span with class 'smaller'.
				_speedValue.Text = _speedText + " <span class='smaller'>" + "menu.MPH".LocString() + "</span>";
			}
		}

		private void Init(object sender, EventArgs e)
		{
			
			// The text widths and the background width all derive from these fixed bounds.
			AnchorBounds = new Rectangle(0, 0, 375, 445);

            _speedometerBG = new BitmapBase();
            _speedometerBG.Img = Assets.speed_control.Speedometer;
            _speedometerBG.Width = AnchorBounds.Width;
            // Copying ScaleX after fitting the width keeps the image's proportions.
            _speedometerBG.ScaleY = _speedometerBG.ScaleX;
            AddChild(_speedometerBG);

			_speedValue = new TextBase();
			_speedValue.Name = "_speedValue";
			_speedValue.FontSize = 80;
			_speedValue.Width = AnchorBounds.Width;
            _speedValue.FontName = "Raleway_SemiBoldItalic";
            _speedValue.TextColor = 0xB8F1FF;
            _speedValue.Filters = TextColors.BlueShadow;
			_speedValue.Align = TextFormatAlign.CENTER;
			_speedValue.VAlign = TextFormatVAlign.BOTTOM;
			_speedValue.MouseEnabled = false;
			_speedValue.Text = "3";
			// The text lines sit 60 units apart, at -60, -120 and -180.
			_speedValue.Y = -60;
            AddChild(_speedValue);

			_rpmValue = new TextBase();
			_rpmValue.Name = "_rpmValue";
			_rpmValue.FontSize = 80;
			_rpmValue.Width = AnchorBounds.Width;
            _rpmValue.FontName = "Raleway_SemiBoldItalic";
			_rpmValue.TextColor = 0xB8F1FF;
            _rpmValue.Filters = TextColors.BlueShadow;
			_rpmValue.Align = TextFormatAlign.CENTER;
			_rpmValue.VAlign = TextFormatVAlign.BOTTOM;
			_rpmValue.MouseEnabled = false;
			_rpmValue.Text = "3";
			_rpmValue.Y = -120;
			AddChild(_rpmValue);

			_gearValue = new TextBase();
			_gearValue.Name = "_gearValue";
			_gearValue.FontSize = 80;
			_gearValue.Width = AnchorBounds.Width;
			_gearValue.FontName = "Raleway_SemiBoldItalic";
			_gearValue.TextColor = 0xB8F1FF;
			_gearValue.Filters = TextColors.BlueShadow;
			_gearValue.Align = TextFormatAlign.CENTER;
			_gearValue.VAlign = TextFormatVAlign.BOTTOM;
			_gearValue.MouseEnabled = false;
			_gearValue.Text = "3";
			_gearValue.Y = -180;
			AddChild(_gearValue);

			StyleSheet	ss = new StyleSheet();
			TextFormat	smallTf = new TextFormat();
			smallTf.FontSize = 70;
			ss.SetStyle("smaller", smallTf);
			
            // The 0 to 1 range matches the fractions the Speed and RPM setters assign.
            _speedBar = new CircularSlider(350, "Menus/assets/png/" + Assets.speed_control.SpeedometerCircle, 0f, 1f, 157);
			
			AddChild(_speedBar);
            _speedBar.ScaleX = 0.53f;
            _speedBar.ScaleY = 0.55f;
            // Both bars share this rotation and nearly the same position and scale, so they
            // overlay one another.
            _speedBar.RotationZ = -45;
			_speedBar.X = -77;
            _speedBar.Y = 185;

            _rpmBar = new CircularSlider(350, "Menus/assets/png/" + Assets.speed_control.SpeedometerCircle2, 0f, 1f, 157);
			_rpmBar.X = -75;
            _rpmBar.Y = 185;
            _rpmBar.RotationZ = -45;
            _rpmBar.ScaleX = 0.53f;
            _rpmBar.ScaleY = 0.54f;
			_rpmBar.value = 0;
			_rpmBar.MouseEnabled = false;
            _rpmBar.MouseChildren = false;
			AddChild(_rpmBar);
			// Running the setter here fills the RPM text and bar. It must stay after both controls
			// are created.
			RPM = 0;
		}
	}
}
