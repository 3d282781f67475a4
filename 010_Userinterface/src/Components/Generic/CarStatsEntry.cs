/*
 * Displays one car statistic as a label, a large right-aligned value and a 10-pixel progress bar
 * across the bottom of a fixed-size area. Child sprites are built only when the entry first
 * reaches the stage, so the MaxValue and ProgressBarRatio setters, which resize the white filling,
 * need the entry to be on stage first. Value only stores a number, and the filling is recomputed
 * from it when MaxValue is set, so Value should be set before MaxValue.
 */
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using UserInterface.Controls;

namespace UserInterface.Components.Generic
{
    public class CarStatsEntry
        : Sprite
    {
        public Sprite bounds;
        private float _value;
        public TextBase tf_label;
        public TextBase tf_value;
        private int _boundsWidth;
        private int _boundsHeigth;
        private float _maxValue;
        private float _progressBarRatio;
        private Sprite _progressBarContainer;
        private Sprite _progressBarBg;
        private Sprite _progressBarFilling;

        public float Value
        {
            set { _value = value; }
        }

        public float MaxValue
        {
            set
            {
                _maxValue = value;
                SetProgressBar();
            }
        }

        public float ProgressBarRatio
        {
            set
            {
                _progressBarRatio = value;
                // Scales the filling directly by a ratio without using Value or MaxValue: a ratio
                // of 0.5 on a 200-wide entry gives a 100-wide filling.
                _progressBarFilling.Width = _boundsWidth * _progressBarRatio;
            }
        }

        public CarStatsEntry(int boundsWidth, int boundsHeigth)
        {
            _boundsWidth = boundsWidth;
            _boundsHeigth = boundsHeigth;
            // Unsubscribed in Init, so children are built only on the first AddedToStage.
            AddedToStage += Init;
        }

        private void Init(object sender, System.EventArgs e)
        {
            AddedToStage -= Init;
            ElementsSetup();
        }

        private void ElementsSetup()
        {
            bounds = new Sprite();
            bounds.Graphics.BeginFill(0x000000);
            bounds.Graphics.DrawRect(0, 0, _boundsWidth, _boundsHeigth);
            bounds.Graphics.EndFill();
            // A near-zero alpha keeps the rectangle effectively invisible while it still reports
            // the full width and height. The text fields and the bar position below use those
            // dimensions.
            bounds.Alpha = 0.00001f;
            AddChild(bounds);

            tf_label = new TextBase();
            tf_label.Name = "tf_label";
            tf_label.Width = bounds.Width;
            tf_label.Align = TextFormatAlign.Left;
            tf_label.FontSize = 25;
            tf_label.Text = "BRUN";
            tf_label.FontName = "rajdhani_semibold";
            tf_label.TextColor = 0x32D3FF;
            tf_label.Y = 20f;
            AddChild(tf_label);

            tf_value = new TextBase();
            tf_value.Name = "tf_value";
            tf_value.Width = bounds.Width;
            tf_value.Align = TextFormatAlign.Right;
            tf_value.FontSize = 50;
            tf_value.TextColor = 0xFFFFFF;
            tf_value.Text = "BRUN";
            AddChild(tf_value);

            _progressBarContainer = new Sprite();
            AddChild(_progressBarContainer);

            _progressBarBg = new Sprite();
            _progressBarContainer.AddChild(_progressBarBg);
            _progressBarBg.Graphics.BeginFill(0x838383);
            _progressBarBg.Graphics.DrawRect(0, 0, _boundsWidth, 10);
            _progressBarBg.Graphics.EndFill();

            _progressBarFilling = new Sprite();
            _progressBarContainer.AddChild(_progressBarFilling);
            _progressBarFilling.Graphics.BeginFill(0xFFFFFF);
            // The filling is drawn at full width and later resized through Width by the setters,
            // so the bar shows as completely filled until one of them runs.
            _progressBarFilling.Graphics.DrawRect(0, 0, _boundsWidth, 10);
            _progressBarFilling.Graphics.EndFill();

            Sprite sprite = new Sprite();
            sprite.Graphics.BeginFill(0x000000);
            sprite.Graphics.DrawRect(0, 0, 3, 10);
            sprite.Graphics.EndFill();
            _progressBarContainer.AddChild(sprite);
            // Three 3-pixel black ticks split the bar into quarters, each centred on its mark. For
            // a width of 200 they sit at X 48.5, 98.5 and 148.5.
            sprite.X = (_boundsWidth * .25f) - (sprite.Width * .5f);

            sprite = new Sprite();
            sprite.Graphics.BeginFill(0x000000);
            sprite.Graphics.DrawRect(0, 0, 3, 10);
            sprite.Graphics.EndFill();
            sprite.X = (_boundsWidth * .5f) - (sprite.Width * .5f);
            _progressBarContainer.AddChild(sprite);

            sprite = new Sprite();
            sprite.Graphics.BeginFill(0x000000);
            sprite.Graphics.DrawRect(0, 0, 3, 10);
            sprite.Graphics.EndFill();
            sprite.X = (_boundsWidth * .75f) - (sprite.Width * .5f);
            _progressBarContainer.AddChild(sprite);

            // Places the 10-pixel bar flush with the bottom edge of the bounds, so a height of 100
            // gives a Y of 90.
            _progressBarContainer.Y = bounds.Y + bounds.Height - 10;
        }

        private void SetProgressBar()
        {
            // The width is the bounds width times value over maximum: a value of 30 and a max of
            // 120 on a 200-wide entry give a width of 50.
            _progressBarFilling.Width = _boundsWidth * (_value / _maxValue);
        }
    }
}
