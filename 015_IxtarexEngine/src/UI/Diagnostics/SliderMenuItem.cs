/*
 * Binds a static float or int property to a MySlider in the debug menu. The constructor keeps the
 * property's value as the default, CreateControl reads the current value and builds the slider,
 * and slider moves update Value, snapped to interval, without writing the property; Save writes
 * Value back. Load sets the property from stored data and keeps it as prevValue, against which
 * changed values show red, while a value equal to the default gets a light-blue label.
 */
using System;
using System.Globalization;
using System.Reflection;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class SliderMenuItem : MenuItem
    {
        private PropertyInfo propertyInfo;

        float minValue;
        float maxValue;
        float interval;
        private float prevValue;
        public MySlider Slider;
        /// <summary>
        /// int.MinValue as a float marks a value never read or set, and Save skips writing while it
        /// holds.
        /// </summary>
        public float Value = int.MinValue;

        private DateTime lastEventTime;

        public float DefaultValue = int.MinValue;

        public SliderMenuItem(string category, PropertyInfo propertyInfo, float minValue, float maxValue, float interval = 0.01f) : base(propertyInfo, category)
        {
            this.propertyInfo = propertyInfo;
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.interval = interval;

            // The property is static, so GetValue takes a null target; a boxed int converts to
            // float as well.
            DefaultValue = Convert.ToSingle(propertyInfo.GetValue(null));
        }

        public override Control CreateControl()
        {
            Value = Convert.ToSingle(propertyInfo.GetValue(null));

            Slider = new MySlider();
            Slider.Name = Label;
            Slider.tf_label.Text = Label + String.Format("(def: {0})", DefaultValue);
            Slider.tf_currentValue.Text = Value.ToString();
            Slider.tf_minValue.Text = minValue.ToString();
            Slider.tf_maxValue.Text = maxValue.ToString();
            // Places the handle at the value's fraction along the slot, e.g. min 0, max 10 and
            // value 2.5 with a slot at x 50 and 300 wide give 50 + 300 × 0.25 = 125.
            Slider.mc_handle.X = Slider.mc_slot.X + Slider.mc_slot.Width * ((Value - minValue) / (maxValue - minValue));
            Slider.Change = new ScrollBar.ScrollBarChangeHandler(Slider_Changed);


            lastEventTime = DateTime.Now;

            Slider.TouchTap += SliderTouchTapHandler;

            return Slider;
        }

        private void SliderTouchTapHandler(object sender, TouchEventArgs touchEvent)
        {
            // Two taps less than 250 ms apart reset Value to the default and move the handle; the
            // property itself changes only at the next Save.
            TimeSpan delta = DateTime.Now.Subtract(lastEventTime);
            if (delta.TotalMilliseconds < 250)
            {
                Value = DefaultValue;
                Slider.tf_currentValue.Text = Value.ToString();
                Slider.tf_currentValue.TextColor = (uint)(Value != prevValue ? 0xff0000 : 0xffffff);
                Slider.tf_label.TextColor = (uint)(Value != prevValue ? 0xff0000 : 0xffffff);
                if (Value == DefaultValue)
                {
                    Slider.tf_label.TextColor = 0x66CCFF;
                }
                if (Slider != null)
                {
                    Slider.mc_handle.X = Slider.mc_slot.X + Slider.mc_slot.Width * ((Value - minValue) / (maxValue  - minValue));
                }
            }

            lastEventTime = DateTime.Now;
        }

        public override void Load(object value)
        {
            // Conversion uses the invariant culture and failures are ignored, leaving the property
            // as it was; any other property type throws.
            if (propertyInfo.PropertyType == typeof(float))
            {
                try
                {
                    propertyInfo.SetValue(null, Convert.ToSingle(value, CultureInfo.InvariantCulture));
                }
                catch (Exception) { }
            }
            else if (propertyInfo.PropertyType == typeof(int))
            {
                try
                {
                    propertyInfo.SetValue(null, Convert.ToInt32(value, CultureInfo.InvariantCulture));
                }
                catch (Exception) { }
            }
            else
                throw new InvalidOperationException("SliderMenuItem can only control float or int parameters");

            prevValue = Convert.ToSingle(propertyInfo.GetValue(null));
            // Snaps down to the interval grid and rounds to four places as Slider_Changed does, so
            // prevValue matches values produced there, e.g. 0.237 with interval 0.01 becomes 0.23.
            prevValue -= (prevValue % interval);
            prevValue = (float)Math.Round(prevValue, 4);
        }

        public override object Save()
        {
            if (Value != int.MinValue)
            {
                try
                {
                    // ChangeType turns the float into the property's type, such as int; a failed
                    // write is ignored and the property's current value is returned.
                    propertyInfo.SetValue(null, Convert.ChangeType(Value, propertyInfo.PropertyType, CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                }
            }
            return propertyInfo.GetValue(null);
        }

        private void Slider_Changed(object sender, float newValue, float prevValue)
        {
            MySlider slider = sender as MySlider;

            // newValue is used as a 0-to-1 fraction of the range, e.g. min 0, max 2 and 0.4567
            // give 0.9134, snapped to 0.91; since % keeps the dividend's sign, negative values
            // snap toward zero.
            var prodValue = minValue + (maxValue - minValue) * newValue;
            prodValue -= (prodValue % interval);
            prodValue = (float)Math.Round(prodValue, 4);
            slider.tf_currentValue.Text = (prodValue).ToString();
            slider.tf_currentValue.TextColor = (uint)(prodValue != this.prevValue ? 0xff0000 : 0xffffff);
            slider.tf_label.TextColor = (uint)(prodValue != this.prevValue ? 0xff0000 : 0xffffff);
            if (prodValue == DefaultValue)
            {
                slider.tf_label.TextColor = 0x66CCFF;
            }
            Value = prodValue;
        }
    }
}
