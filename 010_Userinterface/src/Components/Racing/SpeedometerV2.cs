/*
 * Draws a racing dashboard HUD with a speedometer dial and an RPM dial side by side, each with a
 * rotating needle and text readouts, plus three colored arcs on the RPM dial that mark shift
 * zones. Construction only registers Init for AddedToStage, and Init builds every bitmap, text
 * field and arc, so the Speed, RPM, Gear and SpeedText setters and the zone methods need Init to
 * have run first. The setters store a value, rewrite the matching text and turn a needle by value
 * divided by its maximum times the 230.4-degree sweep. changeShiftingZone turns RPM thresholds
 * into start angles and arc lengths, and UpdateColors tints the RPM text to match the zone the
 * engine reports.
 */
namespace UserInterface.Components.Racing
{
	using System;
    using Game.Components.Gameplay.MiniGames.racing;

	using Game.Utils;
	using Ixtarex.Aspects;
	using Ixtarex.Engine;
	using Ixtarex.Engine.UI.Controls;
	using Ixtarex.Engine.UI.Flash.Display;
	using Ixtarex.Util;
	using UserInterface.Controls;
	using UserInterface.Utilities;
	using UserInterface.Widgets;
    using Ixtarex.Engine.UI.Flash.Text;
    using UserInterface.Config;
    using UserInterface.Assets;
    using Ixtarex.Engine.UI.Flash.Geom;

    public class SpeedometerV2 : ContainerControl, IFastAccess
	{
		/// <summary>
		/// Maximum speed; Speed divides by it to get the needle's fraction of the sweep and also
		/// shows it after the slash in the speed text.
		/// </summary>
		float _maxSpeed;
		float _maxRPM;
		float _rpm;
		float _maxgear;
		float _gear;
		float _speed;
		/// <summary>
		/// Last string passed to SpeedText, without the unit suffix appended for display.
		/// </summary>
		string _speedText;
		
		private TextBase _speedValue;
		private TextBase _rpmValue;
        private TextBase _gearValue;

        private BitmapBase _speedometerBG;
		private BitmapBase _speedometerNeedle;
		private BitmapBase _rpmMeterBG;
		private BitmapBase __rpmMeterNeedle;
        private Sprite _fakeBG;
		private CircularSlider _goodShiftingZone;
		private CircularSlider _greatShiftingZone;
		private CircularSlider _LateShiftingZone;

		/// <summary>
		/// Width given to each dial bitmap and each text box, so both dials come out the same size.
		/// </summary>
		private const float _wheelWidth = 275f;
        /// <summary>
        /// Angle where the zero-RPM end of the shift-zone arcs sits;
        /// computeStartValueAndValueRangeRPM counts back from it as RPM rises.
        /// </summary>
        public float startingAngleRpmMeter = 205;
        /// <summary>
        /// Degrees a needle turns from zero to full scale; both the speed and RPM needles use it,
        /// and it also sets how long the zone arcs are.
        /// </summary>
        private float sizeAngleRPMmeter = 230.4f;

        /// <summary>
        /// Multiplier applied to pixel offsets, font sizes and arc scales in Init; it is set in the
        /// constructor before Init runs.
        /// </summary>
        private float _scaleFromOrignalWidthToNewwidth = 0.0f;

        public float MaxSpeed
        {
            get { return _maxSpeed; }
            set
            {
                _maxSpeed = value;
            }
        }

        public float MaxRPM
        {
            get { return _maxRPM; }
            set
            {
                _maxRPM = value;
            }
        }

        public float RPM
        {
            get { return _rpm; }
            // Turns the RPM needle by its fraction of MaxRPM, so MaxRPM should be set before RPM;
            // for example RPM 4000 with MaxRPM 8000 gives 0.5 * 230.4 = 115.2.
            set {
                _rpm = value;
                _rpmValue.Text = String.Format("{0}", _rpm);
                __rpmMeterNeedle.RotationX = (_rpm / MaxRPM) * sizeAngleRPMmeter;
			}
        }

        public float MaxGear
        {
            get { return _maxgear; }
            set
            {
                _maxgear = value;
            }
        }

        public float Gear
        {
            get { return _gear; }
            set
            {
                _gear = value;
                // Gear 0 shows as "N", and any other gear as its number over MaxGear, e.g. gear 3
                // of 6 gives "Gear : 3/6".
                _gearValue.Text = String.Format("Gear : {0}/{1}", 
                _gear == 0 ? "N": _gear.ToString(), MaxGear);
            }
        }

        public float Speed
        {
            get { return _speed; }
            set {
                _speed = value;
                // Goes through SpeedText so the unit suffix is added; the needle then turns by
                // speed over max, e.g. 60 of 120 gives 115.2.
                SpeedText = String.Format("{0}/{1}", _speed, _maxSpeed);
                _speedometerNeedle.RotationX = (_speed / _maxSpeed) * sizeAngleRPMmeter;
            }
        }

        public string SpeedText
        {
            get { return _speedText; }
            set
            {
                _speedText = value;
                // Adds a span with class 'smaller' holding the localized MPH label after the
                // value.
                _speedValue.Text = _speedText + " <span class='smaller'>" + LocStringExtensions.LocString("menu.MPH", false) + "</span>";
            }
        }

        public SpeedometerV2()
        {
            // Children are built only once the control is on stage, so nothing that touches the
            // text fields or needles works before that.
            AddedToStage += new EventHandler(Init);
            // Turns off mouse input on the gauge and its children so it does not catch clicks
            // meant for things beneath it.
            MouseChildren = MouseEnabled = false;
            _scaleFromOrignalWidthToNewwidth = 0.733333349f;
        }

        /// <summary>
        /// Uses the same three colors as the tints of the good, great and late zone arcs, so the
        /// RPM number matches the arc the engine reports; any other state goes back to the default
        /// text color set in Init.
        /// </summary>
        public void UpdateColors(CarEngineV2.GearState RpmState)
        {
            if(RpmState == CarEngineV2.GearState.GoodShiftUpZone)
                {
                _rpmValue.TextColor = 0x88F7B2u;
            }
            else if(RpmState == CarEngineV2.GearState.GreatShiftUpZone)
            {
                _rpmValue.TextColor = 0x00FF00u;
            }
            else if(RpmState == CarEngineV2.GearState.BadShiftZone)
            {
                _rpmValue.TextColor = 0xFF0000u;
            }
            else
            {
                _rpmValue.TextColor = 0xEAECF6u;
            }
        }

        /// <summary>
        /// Sets three arcs laid end to end: good runs from rpmGood to rpmGreat, great from rpmGreat
        /// to rpmBad, and late from rpmBad to maxRpm. Each call sits in its own block so the out
        /// variable names can be reused.
        /// </summary>
        public void changeShiftingZone(float rpmGood, float rpmGreat, float rpmBad, float maxRpm)
        {
            {
                computeStartValueAndValueRangeRPM(out float starting, out float value,rpmGood, rpmGreat, maxRpm);
                this._goodShiftingZone.StartAngle = starting;
                this._goodShiftingZone.value = value;
            }

            {
                computeStartValueAndValueRangeRPM(out float starting, out float value, rpmGreat, rpmBad, maxRpm);
                this._greatShiftingZone.StartAngle = starting;
                this._greatShiftingZone.value = value;
            }

            {
                computeStartValueAndValueRangeRPM(out float starting, out float value, rpmBad, maxRpm, maxRpm);
                this._LateShiftingZone.StartAngle = starting;
                this._LateShiftingZone.value = value;
            }
        }

        /// <summary>
        /// Sets all three arcs' Visible to the argument, so passing true shows them.
        /// </summary>
        public void hideRPMZone(bool visible)
        {
            this._goodShiftingZone.Visible = visible;
            this._greatShiftingZone.Visible = visible;
            this._LateShiftingZone.Visible = visible;
        }

        /// <summary>
        /// Start angle counts back from startingAngleRpmMeter by the RPM fraction of the sweep. The
        /// arc length is the RPM span as a fraction of maxRpm times 230.4/360. Example: start 6000,
        /// end 7000, max 8000 gives start 205 - 230.4 * 0.75 = 32.2 and length 0.125 * 0.64 = 0.08.
        /// </summary>
        public void computeStartValueAndValueRangeRPM(out float startValue, out float valueRangeRPM, float rpmStart, float rpmEnd, float maxRpm)
        {
            float factorRpmTo360Degree = (this.sizeAngleRPMmeter/360);
            startValue = this.startingAngleRpmMeter - this.sizeAngleRPMmeter * (rpmStart / maxRpm);
            valueRangeRPM = ((rpmEnd - rpmStart) / (maxRpm)) * factorRpmTo360Degree;
        }

        /// <summary>
        /// Moves only the good zone's start angle; the other two arcs keep theirs.
        /// </summary>
        public void UpdateStarting(float startingAngle)
        {
            this._goodShiftingZone.StartAngle = startingAngle;
        }

        private void Init(object sender, EventArgs e)
        {
            // Fixed layout area that holds both dials side by side.
            this.AnchorBounds = new Rectangle(0, 0, 570, 445);

            _speedometerBG = new BitmapBase();
            _speedometerBG.Img = speed_control.Speedometer_2;
            // A centered pivot makes the dial and its needle share a center, so the needle turns
            // about the middle of the dial.
            _speedometerBG.NormalizedPivot = new Vector2(0.5f, 0.5f);
            _speedometerBG.Width = _wheelWidth;
            // ScaleY copies ScaleX so the bitmap keeps its proportions after its width is set.
            _speedometerBG.ScaleY = _speedometerBG.ScaleX;
            AddChild(_speedometerBG);

			_speedometerNeedle = new BitmapBase();
			_speedometerNeedle.NormalizedPivot = new Vector2(0.5f, 0.5f);
			_speedometerNeedle.Img = speed_control.Speedometer_2_Needle;
			_speedometerNeedle.Width = _wheelWidth;
			_speedometerNeedle.ScaleY = _speedometerNeedle.ScaleX;
			// Placed on the speedometer background's position so the needle sits over the dial's
			// center.
			_speedometerNeedle.X = _speedometerBG.X;
			_speedometerNeedle.Y = _speedometerBG.Y;
			AddChild(_speedometerNeedle);

			_rpmMeterBG = new BitmapBase();
            _rpmMeterBG.Img = speed_control.Rpmmeter;
			_rpmMeterBG.NormalizedPivot = new Vector2(0.5f, 0.5f);
			_rpmMeterBG.Width = _wheelWidth;
			_rpmMeterBG.ScaleY = _rpmMeterBG.ScaleX;
            // Puts the RPM dial to the right of the speedometer, one dial width plus a scaled
            // 20-unit gap away.
            _rpmMeterBG.X += _speedometerBG.X + _speedometerBG.Width + 20 * _scaleFromOrignalWidthToNewwidth;
            AddChild(_rpmMeterBG);

			__rpmMeterNeedle = new BitmapBase();
			__rpmMeterNeedle.NormalizedPivot = new Vector2(0.5f, 0.5f);
			__rpmMeterNeedle.Img = speed_control.Rpmmeter_Needle;
			__rpmMeterNeedle.Width = _wheelWidth;
			__rpmMeterNeedle.ScaleY = __rpmMeterNeedle.ScaleX;
            __rpmMeterNeedle.Y = _rpmMeterBG.Y;
            __rpmMeterNeedle.X = _rpmMeterBG.X;
			AddChild(__rpmMeterNeedle);

            _speedValue = new TextBase();
            _speedValue.Name = "_speedValue";
            _speedValue.Width = _wheelWidth;
            _speedValue.FontName = "Raleway_SemiBoldItalic";
            _speedValue.TextColor = 0xEAECF6u;
            _speedValue.Filters = TextColors.BasicShadow;
            _speedValue.Align = TextFormatAlign.CENTER;
			_speedValue.VAlign = TextFormatVAlign.MIDDLE;
            _speedValue.MouseEnabled = false;
            // Placeholder text until the first Speed or SpeedText assignment replaces it.
            _speedValue.Text = "3";
            _speedValue.FontSize = GameMath.FloorInt(20 * _scaleFromOrignalWidthToNewwidth);
            // Places the speed readout a scaled 40 units below the speedometer's vertical
            // midpoint.
            _speedValue.Y = _speedometerBG.Y + _speedometerBG.Height/2 + 40 * _scaleFromOrignalWidthToNewwidth;
            AddChild(_speedValue);

            _rpmValue = new TextBase();
            _rpmValue.Name = "_rpmValue";
            _rpmValue.Width = _wheelWidth;
            _rpmValue.FontName = "Raleway_SemiBoldItalic";
            _rpmValue.TextColor = 0xEAECF6u;
            _rpmValue.Filters = TextColors.BasicShadow;
            _rpmValue.Align = TextFormatAlign.LEFT;
            _rpmValue.VAlign = TextFormatVAlign.MIDDLE;
            _rpmValue.MouseEnabled = false;
			_rpmValue.Text = "3";
            _rpmValue.FontSize = GameMath.FloorInt(25 * _scaleFromOrignalWidthToNewwidth);
            _rpmValue.Y = _rpmMeterBG.Y + _rpmMeterBG.Height / 2 + 20 * _scaleFromOrignalWidthToNewwidth;
            // Puts the RPM readout right of the RPM dial's center, left-aligned so longer numbers
            // grow to the right.
            _rpmValue.X = _rpmMeterBG.X + _rpmMeterBG.Width / 2 + 30 * _scaleFromOrignalWidthToNewwidth;
            AddChild(_rpmValue);

            _gearValue = new TextBase();
            _gearValue.Name = "_gearValue";
            _gearValue.FontSize = 80;
            _gearValue.Width = _wheelWidth;
            _gearValue.FontName = "Raleway_SemiBoldItalic";
            _gearValue.TextColor = 0xEAECF6u;
            _gearValue.Filters = TextColors.BasicShadow;
            _gearValue.Align = TextFormatAlign.CENTER;
            _gearValue.VAlign = TextFormatVAlign.BOTTOM;
            _gearValue.MouseEnabled = false;
			_gearValue.Text = "3";
            // Anchors the gear label to the bottom edge of the speedometer dial, and bottom
            // alignment makes the text rise from there.
            _gearValue.Y = _speedometerBG.Y + _speedometerBG.Height;
            _gearValue.X = _speedometerBG.X + _speedometerBG.Width / 2;
            AddChild(_gearValue);

            var styleSheet = new StyleSheet();
			var format = new TextFormat();
			format.FontSize = 70;
			styleSheet.SetStyle("smaller", format);

            // All three zone arcs use the same image, scale, rotation and position, and differ
            // only in tint and in the start and length set later.
            _goodShiftingZone = new CircularSlider(360, "Menus/assets/png/" + speed_control.RpmCircleSpdmt2, 0, 1, startingAngleRpmMeter);
            _goodShiftingZone.ScaleX = 0.53f * _scaleFromOrignalWidthToNewwidth;
            _goodShiftingZone.ScaleY = 0.55f * _scaleFromOrignalWidthToNewwidth;
            _goodShiftingZone.RotationZ = -45;
            _goodShiftingZone.X = _rpmMeterBG.X - 35 * _scaleFromOrignalWidthToNewwidth;
            _goodShiftingZone.Y = _rpmMeterBG.Pivot.Y;
            _goodShiftingZone.MouseEnabled = false;
            _goodShiftingZone.MouseChildren = false;
			// The good arc starts at 0.9 and the other two at 0, until changeShiftingZone sets
			// real ranges.
			_goodShiftingZone.value = 0.9f;
            Colorize.Tint(_goodShiftingZone, 0x88F7B2u, 100);
            AddChild(_goodShiftingZone);

			_greatShiftingZone = new CircularSlider(360, "Menus/assets/png/" + speed_control.RpmCircleSpdmt2, 0, 1, startingAngleRpmMeter);
			_greatShiftingZone.ScaleX = 0.53f * _scaleFromOrignalWidthToNewwidth;
			_greatShiftingZone.ScaleY = 0.55f * _scaleFromOrignalWidthToNewwidth;
			_greatShiftingZone.RotationZ = -45;
			_greatShiftingZone.X = _rpmMeterBG.X - 35 * _scaleFromOrignalWidthToNewwidth;
			_greatShiftingZone.Y = _rpmMeterBG.Pivot.Y;
			_greatShiftingZone.MouseEnabled = false;
			_greatShiftingZone.MouseChildren = false;
			_greatShiftingZone.value = 0f;
			Colorize.Tint(_greatShiftingZone, 0x00FF00u, 100);
			AddChild(_greatShiftingZone);

			_LateShiftingZone = new CircularSlider(360, "Menus/assets/png/" + speed_control.RpmCircleSpdmt2, 0, 1, startingAngleRpmMeter);
			_LateShiftingZone.ScaleX = 0.53f * _scaleFromOrignalWidthToNewwidth;
			_LateShiftingZone.ScaleY = 0.55f * _scaleFromOrignalWidthToNewwidth;
			_LateShiftingZone.RotationZ = -45;
			_LateShiftingZone.X = _rpmMeterBG.X - 35 * _scaleFromOrignalWidthToNewwidth;
			_LateShiftingZone.Y = _rpmMeterBG.Pivot.Y;
			_LateShiftingZone.MouseEnabled = false;
			_LateShiftingZone.MouseChildren = false;
			_LateShiftingZone.value = 0f;
			Colorize.Tint(_LateShiftingZone, 0xFF0000u, 100);
			AddChild(_LateShiftingZone);
			
            // Resets the needle and RPM text, replacing the "3" placeholder; this needs MaxRPM to
            // have been set beforehand.
            RPM = 0;
        }
    }
}
