/*
 * Binds a static bool property to a MySwitch in the debug menu, writing the property as soon as
 * the switch changes. The label turns red when the switch differs from its value when the control
 * was built, and the handlers detach themselves once the switch leaves the stage.
 */
using System;
using System.Reflection;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Util;

namespace Ixtarex.Engine.UI.Diagnostics
{
    public class SwitchMenuItem : MenuItem
    {
        private PropertyInfo propertyInfo;
        private bool defaultValue;
        public SwitchMenuItem(string category, PropertyInfo propertyInfo) : base(propertyInfo, category)
        {
            this.propertyInfo = propertyInfo;
            defaultValue = (bool)(propertyInfo.GetValue(null));
        }

        public override Control CreateControl()
        {
            MySwitch mySwitch = new MySwitch()
            {
                Name = this.Label,
                LabelSprite = new Textfield()
                {
                    Width = 300,
                    Height = 50,
                    TextFormat = DebugMenu.GetTextFormat()
                },
                Label = this.Label,

            };
            bool value = (bool)propertyInfo.GetValue(null);
            mySwitch.Checked = value;
            // The default is reset to the value at creation, so red means changed since this
            // control was made.
            defaultValue = value;

            mySwitch.DrawCheckGraphic();
            mySwitch.RemovedFromStage += Switch_RemovedFromStage;
            mySwitch.CheckedChanged += Switch_CheckedChanged;

            return mySwitch;
        }

        public override void Load(object value)
        {
            try
            {
                // A value of the wrong type makes SetValue throw; the error is ignored and the
                // property stays unchanged.
                propertyInfo.SetValue(null, value);
            }
            catch (Exception) { }
        }

        public override object Save()
        {
            return propertyInfo.GetValue(null);
        }

        /// <summary>
        /// Removing both handlers means a switch taken off the stage no longer writes the property.
        /// </summary>
        private void Switch_RemovedFromStage(object sender, EventArgs e)
        {
            (sender as Switch).RemovedFromStage -= Switch_RemovedFromStage;

            (sender as Switch).CheckedChanged -= Switch_CheckedChanged;
        }

        private void Switch_CheckedChanged(object sender, EventArgs e)
        {
            MySwitch tg = sender as MySwitch;

            // If the property rejects the value, the switch is set back to the property's current
            // value.
            try
            {
                propertyInfo.SetValue(null, tg.Checked);
            }
            catch (Exception)
            {
                tg.Checked = Convert.ToBoolean(propertyInfo.GetValue(null));
            }
            (tg.LabelSprite as Textfield).TextColor = (uint)((tg.Checked == defaultValue) ? 0xFFFFFF : 0xFF0000);
            tg.DrawCheckGraphic();
        }
    }
}
