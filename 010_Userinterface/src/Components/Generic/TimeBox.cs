/*
 * Shows a remaining time in a centred label. Assigning TimeLeft stores the seconds and rewrites
 * the label through the shared machine-timer formatter. Before any assignment the label shows a
 * localized placeholder.
 */
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using UserInterface.Controls;
using static UserInterface.Utilities.TextUtilities;

namespace UserInterface.Components.Generic
{
    public class TimeBox : Sprite
    {
        private int time;
        public TextBase tf_label;

        public int TimeLeft
        {
            set
            {
                time = value;
                RefreshTimer();
            }
        }

        public TimeBox()
        {
            Init();
        }

        private void Init()
        {
            //Create Label
            tf_label = new TextBase();
            tf_label.Name = "tf_label";
            tf_label.Width = 175;
            tf_label.Align = Ixtarex.Engine.UI.Flash.Text.TextFormatAlign.Center;
            tf_label.FontSize = 50;
            tf_label.AntiSpillType = Ixtarex.Engine.UI.Flash.Text.AntiSpillType.None;
            tf_label.FontName = "rajdhani_semibold";
            tf_label.TextColor = 0x1d7da;
            // Placeholder shown until TimeLeft is first set.
            tf_label.Text = "menu.PRODUCTION_EMPTY".LocString(false);
            AddChild(tf_label);
        }

        private void RefreshTimer()
        {
            // tf_label is a public field that can be replaced from outside, so it is checked
            // before use.
            if (tf_label != null)
            {
                // The stored value is read as a number of seconds.
                Time t = Time.FromSeconds(time);
                tf_label.Text = GetMachineTimer(t, TimeType.Days, false);
            }
        }
    }
}
