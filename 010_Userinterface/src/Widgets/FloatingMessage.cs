/*
 * Shows a line of centered white text inside a given parent for a set duration while fading it
 * out. Show sets the text, restarts a timer, starts a tween of Alpha to 0 over the same duration,
 * then adds the control to the parent. When the timer ticks, TimerComplete stops it, removes the
 * control from its parent and kills the tween. Both constructors run CreateMessage first, since
 * Show writes straight to _message.
 */
using System;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Controls;
using TextField = Ixtarex.Engine.UI.Flash.Text.Textfield;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Widgets
{
	class FloatingMessage : Control
	{
        private Tween _fadeOut;
        private Timer _timer;
        private TextBase _message;

        private const float _defaultWidth = 1200f;
        private const float _defaultHeight = 50f;

        public FloatingMessage()
            :base()
        {
            CreateMessage(_defaultWidth, _defaultHeight);
        }

        public FloatingMessage(float width, float height)
            : base()
        {
            CreateMessage(width, height);
        }

        public void Show(string message, long duration, DisplayObjectContainer parent)
        {
            _message.Text = message;

            // Unhooking the earlier timer stops its Tick from calling TimerComplete again for a
            // message that has already been replaced.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= TimerComplete;
            }

            _timer = new Timer(duration);
            _timer.Tick += TimerComplete;
            _timer.Start();

            // The fade shares the timer's duration, so the text reaches Alpha 0 about when the
            // timer removes the control; the quartic ease-in keeps it nearly opaque early and
            // drops quickly near the end.
            _fadeOut = Tween.To(_message, duration, new TweenProperties(new { Alpha = 0 }, Easing.Quartic.EaseIn));

            // Added last, after the timer and tween are running; calling Show again replaces both
            // after stopping the earlier timer.
            parent.AddChild(this);
        }

        private void TimerComplete(object sender, EventArgs e)
        {
            // Stopping first keeps the timer from ticking again and calling RemoveChild on a
            // control that has already left its parent.
            _timer.Stop();

            Parent.RemoveChild(this);

            _fadeOut.Kill(false);
        }

        private void CreateMessage(float width, float height)
        {
            // The bounds match the text field's size, so the defaults give a 1200 by 50 area.
            AnchorBounds = new Rectangle(0f, 0f, width, height);

            _message = new TextBase();
            _message.FontName = "Montserrat-ExtraBold";
            _message.TextColor = 0xFFFFFF;
            _message.Align = TextFormatAlign.Center;
            _message.VAlign = TextFormatVAlign.Bottom;
            _message.AntiSpillType = AntiSpillType.None;
            _message.FontSize = 45;
            _message.Width = width;
            _message.Height = height;

            AddChild(_message);
        }
    }
}
