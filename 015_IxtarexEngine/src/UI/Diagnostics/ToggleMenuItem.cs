/*
 * Binds a static property to a button that cycles through a fixed set of values in the debug menu,
 * showing the entry of names at the same position as the selected value. Each tap writes the next
 * value to the property at once, and the row label turns red when it differs from the value seen
 * when the control was built. Save returns null while the property holds its startup default, so
 * only changed values are stored.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Util;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class ToggleMenuItem : MenuItem
    {
        private PropertyInfo propertyInfo;

        private Control control;

        private object defaultValue;
        private object previousValue;

        private string[] names;
        private object[] values;

        private int selectedIndex;
        public ToggleMenuItem(string category, PropertyInfo propertyInfo, string[] names, object[] values) : base(propertyInfo, category)
        {
            this.propertyInfo = propertyInfo;
            this.names = names;
            this.values = values;

            defaultValue = propertyInfo.GetValue(null);

            // Position of the default among values, or -1 when absent, in which case the first tap
            // selects values[0].
            selectedIndex = new List<object>(values).IndexOf(defaultValue);
        }

        public override Control CreateControl()
        {
            ContainerControl container = new ContainerControl();
            container.Name = propertyInfo.Name;

            Textfield label = new Textfield();
            label.Name = "tf_label";
            label.TextFormat = DebugMenu.GetTextFormat();
            label.Width = 200;
            label.Height = 50;
            label.Text = propertyInfo.Name;
            container.AddChild(label);

            // Get previous value (just in case user want to back)
            previousValue = propertyInfo.GetValue(null);

            // Create button
            Button button = new Button()
            {
                X = 200,
                LabelSprite = new Textfield()
                {
                    TextFormat = DebugMenu.GetTextFormat(),
                    Width = 200,
                    Height = 50,
                },
                Label = previousValue.ToString(),
            };

            // Until the first tap the button shows the current value's ToString, not an entry of
            // names.
            button.TouchEnd += Button_TouchEnd;
            container.AddChild(button);

            // Sets the button's hit rectangle to the container's bounds measured in the button's
            // coordinate space.
            button.HitRect = container.GetBounds(button);

            // The container is kept so the tap handler can find the label by its name.
            return control = container;
        }

        private void Button_TouchEnd(object sender, Flash.Display.TouchEventArgs touchEvent)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Wraps to 0 after the last value, e.g. with three values the index runs 0, 1, 2,
                // 0.
                selectedIndex++;
                if (selectedIndex > values.Length - 1)
                    selectedIndex = 0;

                // Update button label
                button.Label = names[selectedIndex];

                // Set property value
                propertyInfo.SetValue(null, values[selectedIndex]);

                // If value is changed, change label in red
                (control.GetChildByName("tf_label") as Textfield).TextColor = (values[selectedIndex].Equals(previousValue) ? (uint)0xFFFFFF : (uint)0xFF0000);
            }
        }
        public override void Load(object value)
        {
            // For an enum property the stored value is read as a position in Enum.GetValues and
            // must be a boxed long, since it is unboxed with a (long) cast.
            if (MoreReflection.IsEnum(propertyInfo.PropertyType))
                value = Enum.GetValues(propertyInfo.PropertyType).GetValue((long)value);

            propertyInfo.SetValue(null, value);
        }

        public override object Save()
        {
            object currentValue = propertyInfo.GetValue(null);
            // Compares without calling Equals on a null current value.
            if (currentValue == null ? defaultValue == null : currentValue.Equals(defaultValue))
                return null;

            return currentValue;
        }
    }
}
