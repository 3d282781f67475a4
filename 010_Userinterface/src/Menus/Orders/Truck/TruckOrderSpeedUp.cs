/*
 * Builds a panel for a truck order slot that is waiting for its next order: a title saying whether
 * the last order was cancelled or completed, a live countdown to the order's end time, and a
 * footer offering to wait or pay to skip. SetContent binds an order and its building, then starts
 * a 16 ms timer whose every tick refreshes both the countdown and the skip cost. Skip stops those
 * refreshes and asks the building to skip the order. Removal from the stage detaches the button
 * and timer handlers, and ResetContent drops the timer so the next SetContent creates a fresh one.
 */
using Game.Components.Gameplay.Buildings.Orders;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Linq;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Orders.Truck
{
    class TruckOrderSpeedUp : Control, IFastAccess
    {
        AtomicComponent _building;
        public IOrder data { get; private set; }
        FancyButton _skipButton;
        TextWithIcon _payAmount;
        Textfield _free;
        Textfield _time;
        Textfield _title;
        Timer _timer;
        DateTime _endTime;

        /// <summary>
        /// Height of the bottom strip; the inner background and the content wrapper both subtract
        /// it from the panel height.
        /// </summary>
        const float _footer = 164;
        const float _bgMargins = 10;
        const float _hMargins = 40;
        const float _vMargins = 25;

        public TruckOrderSpeedUp(float width, float height)
        {
            this.AnchorBounds = new Rectangle(0, 0, width, height);

            // Full-size tinted background; mouse input is disabled on it so clicks reach the
            // controls above.
            var bg = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.common.panel_bg_round, width, height, 0, 0, 0, 0);
            Colorize.Tint(bg, 0x0E1221, 100);
            bg.MouseEnabled = false;
            this.AddChild(bg);

            // Inset by _bgMargins on the left, right and top, and ending where the footer begins;
            // for a height of 500 it is 500 - 164 - 10 = 326 tall.
            var bgInner = new NineSliceSprite("Menus/assets/png/" + UserInterface.Assets.orders.order_items_bg, width - _bgMargins * 2, height - _footer - _bgMargins, 0, 0, 0, 0);
            bgInner.X = _bgMargins;
            bgInner.Y = _bgMargins;
            bgInner.MouseEnabled = false;
            this.AddChild(bgInner);

            // Content area inset by the horizontal and vertical margins; its height leaves out the
            // footer and both vertical margins.
            var wrapper = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, width - _hMargins * 2, height - _footer - _vMargins * 2)
            };
            wrapper.X = _hMargins;
            wrapper.Y = _vMargins;
            wrapper.MouseEnabled = false;
            this.AddChild(wrapper);

            // Starts with the cancelled text, but SetContent always replaces it.
            _title = new Textfield()
            {
                Width = wrapper.AnchorBounds.Width,
                Height = 60,
                FontSize = 55,
                FontName = "rajdhani_semibold",
                TextColor = 0x3A3532,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.ORDER_CANCELLED".LocString()
            };
            wrapper.AddChild(_title);

            var middle = new Textfield
            {
                Width = wrapper.AnchorBounds.Width,
                Height = 60,
                Y = _title.Height + 20,
                FontSize = 55,
                FontName = "rajdhani_semibold",
                TextColor = 0x405F6A,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.NEXT_ORDER_WILL".LocString()
            };
            wrapper.AddChild(middle);

            var timeBefore = new Textfield()
            {
                Width = wrapper.AnchorBounds.Width / 2,
                Height = 60,
                Y = middle.Y + middle.Height,
                FontSize = 55,
                FontName = "rajdhani_semibold",
                TextColor = 0x405F6A,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.APPEAR_IN".LocString()
            };
            wrapper.AddChild(timeBefore);

            _time = new Textfield()
            {
                Width = wrapper.AnchorBounds.Width / 2,
                Height = 60,
                Y = timeBefore.Y,
                FontSize = 55,
                FontName = "rajdhani_semibold",
                TextColor = 0x3A3532,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                Text = "00:00:00"
            };
            wrapper.AddChild(_time);

            // Both widths shrink to their measured text so the label and the countdown can be
            // centred as a pair; _time is measured once on "00:00:00", and later text changes do
            // not re-measure it.
            timeBefore.Width = timeBefore.GetLineMetrics(0).Width;
            _time.Width = _time.GetLineMetrics(0).Width;
            // For a wrapper width of 400, a label 150 wide and a countdown 130 wide, X = (400 -
            // 150 - 130 + 5) / 2 = 62.5, and the countdown then starts at 62.5 + 150 + 5 = 217.5.
            timeBefore.X = (wrapper.AnchorBounds.Width - timeBefore.Width - _time.Width + 5) / 2;
            _time.X = timeBefore.X + timeBefore.Width + 5;

            var footerWrapper = new ContainerControl
            {
                AnchorBounds = new Rectangle(0, 0, width, _footer)
            };
            footerWrapper.Y = height - _footer;
            this.AddChild(footerWrapper);

            var beforePay = new Textfield() 
            {
                Width = 180,
                Height = _footer,
                FontSize = 60,
                FontName = "rajdhani_semibold",
                TextColor = 0xEAECF6,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Right,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.WAIT".LocString()
            };
            footerWrapper.AddChild(beforePay);

            var orText = new Textfield()
            {
                Width = 64,
                Height = _footer,
                FontSize = 50,
                FontName = "rajdhani_semibold",
                TextColor = 0xEAECF6,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.OR".LocString()
            };
            footerWrapper.AddChild(orText);

            var afterPay = new Textfield()
            {
                Width = 180,
                Height = _footer,
                FontSize = 60,
                FontName = "rajdhani_semibold",
                TextColor = 0x00FF7E,
                AntiSpillType = AntiSpillType.None,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Middle,
                Text = "menu.SPEED_UP".LocString()
            };

            footerWrapper.AddChild(afterPay);
            beforePay.Width = beforePay.GetLineMetrics(0).Width;
            orText.Width = orText.GetLineMetrics(0).Width;
            afterPay.Width = afterPay.GetLineMetrics(0).Width;
            // Centres the three footer labels within a fixed 500-unit span rather than the panel
            // width; with widths 150, 40 and 170, X = (500 - 370) / 2 = 65, so "or" sits at 220
            // and the speed-up label at 265.
            beforePay.X = (250 * 2 - (beforePay.Width + orText.Width + afterPay.Width + _bgMargins)) / 2;
            orText.X = beforePay.X + beforePay.Width + 5;
            afterPay.X = orText.X + orText.Width + 5;

            // Besides the button, this returns the cost label and the free label through out
            // parameters; UpdateSkipCost switches between them.
            _skipButton = MenuUtils.CreateSkipButton(300, 80, out _payAmount, out _free, 10, 60, 30);

            // Right-aligned inside the horizontal margin and centred vertically in the footer
            // strip.
            _skipButton.X = width - _skipButton.AnchorBounds.Width - _hMargins;
            _skipButton.Y = (_footer - _skipButton.AnchorBounds.Height) / 2;
            _skipButton.onClick += Skip;
            footerWrapper.AddChild(_skipButton);

            this.RemovedFromStage += OnRemoved;
        }

        void OnRemoved(object sender, EventArgs e)
        {
            _skipButton.onClick -= Skip;
            if (_timer != null)
            {
                _timer.Tick -= OnTimerRefresh;
                _timer.Stop();
            }
        }

        /// <summary>
        /// The title reads cancelled only when the order is a concrete Order with WasCancelled set;
        /// any other IOrder shows completed. The timer is created once, so repeated calls only swap
        /// the order, building and end time. The two updates at the end fill the countdown and cost
        /// before the first tick.
        /// </summary>
        public void SetContent(IOrder order, AtomicComponent building)
        {
            data = order;
            if (data is Order && (data as Order).WasCancelled)
                _title.Text = "menu.ORDER_CANCELLED".LocString();
            else _title.Text = "menu.ORDER_COMPLETED".LocString();

            _building = building;
            _endTime = order.EndTime;
            if (_timer == null)
            {
                _timer = new Timer(16);
                _timer.Start();
                _timer.Tick += OnTimerRefresh;
            }
            UpdateTime();
            UpdateSkipCost();
        }

        /// <summary>
        /// Clearing data makes UpdateSkipCost return early, and nulling the timer lets the next
        /// SetContent create and start a new one.
        /// </summary>
        public void ResetContent()
        {
            data = null;
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// Refreshes stop before the building is asked, so the countdown stays frozen; when no
        /// building is set, no skip request is made.
        /// </summary>
        void Skip()
        {
            _timer.Tick -= OnTimerRefresh;
            _timer.Stop();
            _building?.SkipOrder(data);
        }

        void OnTimerRefresh(object sender, EventArgs e)
        {
            UpdateTime();
            UpdateSkipCost();
        }

        /// <summary>
        /// The countdown is clamped at zero once server time passes the end time, so it never shows
        /// a negative value.
        /// </summary>
        void UpdateTime()
        {
            var delta = TimeSpan.Zero;
            if (ServerTime.Now < _endTime)
                delta = _endTime - ServerTime.Now;

            _time.Text = TextUtilities.LocalizedFormatTime(delta);
        }

        /// <summary>
        /// Only the first entry of the cost table is used. Both labels are hidden first, so a null
        /// or empty table leaves neither visible; an amount above zero shows the number, and an
        /// amount of zero or less shows the free label instead.
        /// </summary>
        void UpdateSkipCost()
        {
            // Covers ticks and calls made while no order is bound, for example after ResetContent.
            if (data == null) return;

            var skipCostTable = _building.GetOrderSkipCost(data)?.FirstOrDefault();
            _payAmount.Visible = false;
            _free.Visible = false;

            if (skipCostTable != null)
            {
                if (skipCostTable.Amount > 0)
                {
                    _payAmount.Visible = true;
                    _payAmount.SetText(skipCostTable.Amount.ToString(), 2000);
                }
                else _free.Visible = true;
            }
        }
    }
}
