/*
 * Builds one order card for a truck order screen: a tinted background, a grid of required items,
 * and a footer with a destination label, a location marker, a trash button and a send-out button.
 * The constructor lays out the fixed parts once. SetContent then fills them from an order,
 * rebuilds the item grid and resizes the card through ResizeWindow. While the order still has time
 * left, a timer keeps calling UpdateTime, which turns the stored start and end times into the
 * cooldown bar's fill, and the send-out button stays hidden. Button clicks hand the current order
 * to the onTrash or onFullfill subscribers.
 */
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Utils;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using System;
using UserInterface.Assets;
using UserInterface.Bridges.Inventory;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;
using ProgressBar = UserInterface.Widgets.ProgressBar;

namespace UserInterface.Menus.Orders.Truck
{
    class TruckOrderContent : Control
    {
        /// <summary>
        /// Raised with the card's current order when the trash button is clicked; with no
        /// subscriber a click does nothing.
        /// </summary>
        public delegate void OnTrash(IOrder data);
        public OnTrash onTrash;

        /// <summary>
        /// Raised with the card's current order when the send-out button is clicked.
        /// </summary>
        public delegate void OnFullfill(IOrder data);
        public OnFullfill onFullfill;

        /// <summary>
        /// The order last passed to SetContent; null until then, so a click before any SetContent
        /// passes null.
        /// </summary>
        public IOrder data { get; private set; }

        private FancyButton _fullfillButton;
        private ContainerControl _itemsContainer;
        private ContainerControl _footerContainer;
        private Ixtarex.Engine.UI.Sprites.NineSliceSprite _bg;
        private Ixtarex.Engine.UI.Sprites.NineSliceSprite _itemsBg;
        private Textfield _taskName;
        private ProgressBar _cooldownSlider;
        private Control _locationMarker;

        /// <summary>
        /// Shared by SetContent and UpdateTime: SetContent sets the start and end window from
        /// server time, and each tick measures progress within it.
        /// </summary>
        private Timer _timer;
        private DateTime _endTime;
        private DateTime _startTime;

        /// <summary>
        /// Grid layout uses three items per row, and each row takes 225, which is _itemHeight plus
        /// _itemsVSpacing.
        /// </summary>
        private const int _columns = 3;
        private const float _footer = 164;
        /// <summary>
        /// Extra height that ResizeWindow adds under the background; it is also taken off the items
        /// area width before that width is split into columns.
        /// </summary>
        private const float _belowPanel = 150;
        private const float _bgMargins = 10f;
        private const float _hMargins = 80f;
        private const float _vMargins = 25f;
        private const float _itemsHSpacing = 75f;
        private const float _itemsVSpacing = 25f;
        private const float _itemHeight = 200;

 

        public TruckOrderContent(float width)
        {
            // Starting height only; SetContent replaces it through ResizeWindow.
            AnchorBounds = new Rectangle(0,0, width, 150 + _footer);

            _bg = new Ixtarex.Engine.UI.Sprites.NineSliceSprite("Menus/assets/png/" + common.panel_bg_round, width, _footer, 0, 0, 0, 0);
            Colorize.Tint(_bg, 0x0E1221);
            _bg.MouseEnabled = false;
            AddChild(_bg);

            // Starts at zero height; ResizeWindow later sizes it to the area above the footer.
            _itemsBg = new Ixtarex.Engine.UI.Sprites.NineSliceSprite("Menus/assets/png/" + orders.order_items_bg, width - _bgMargins * 2, 0, 0, 0, 0, 0);
            _itemsBg.X = _bgMargins;
            _itemsBg.Y = _bgMargins;
            _itemsBg.MouseEnabled = false;
            AddChild(_itemsBg);

            //Items
            _itemsContainer = new ContainerControl();
            _itemsContainer.AnchorBounds = new Rectangle(0, 0, width - _hMargins * 2, 0);
            _itemsContainer.X = _hMargins;
            _itemsContainer.Y = _vMargins;
            _itemsContainer.MouseEnabled = false;
            AddChild(_itemsContainer);

            //Footer
            _footerContainer = new ContainerControl();
            _footerContainer.AnchorBounds = new Rectangle(0, 0, width, _footer);
            _footerContainer.MouseEnabled = false;
            AddChild(_footerContainer);

            _locationMarker = new BitmapBase(orders.location, false, 50f, 50f);
            _locationMarker.Width = 170f;
            _locationMarker.Height = 170f;
            // Centred horizontally; Y is 164 - 85 - 20 = 59, so the 170-tall marker reaches 229,
            // past the footer's bottom, and the task name below it lands in the _belowPanel space.
            _locationMarker.X = (width - _locationMarker.Width) / 2;
            _locationMarker.Y = _footer - _locationMarker.Height / 2f - 20f;
            _locationMarker.MouseEnabled = false;
            _footerContainer.AddChild(_locationMarker);

            _taskName = new Textfield();
            _taskName.FontName = Constants.RAJDHANI_SEMIBOLD;
            _taskName.TextColor = 0xEAECF6;
            _taskName.Align = TextFormatAlign.CENTER;
            _taskName.VAlign = TextFormatVAlign.MIDDLE;
            _taskName.FontSize = 45;
            _taskName.Width = width;
            _taskName.Height = 70;
            _taskName.Y = _locationMarker.Y + _locationMarker.Height;
            _taskName.Text = "NAME OF THE TASK";
            _footerContainer.AddChild(_taskName);

            FancyButton trashButton = CreateTrashButton();
            // Sits at the left edge, centred vertically in the footer.
            trashButton.X = -10;
            trashButton.Y = (_footer - trashButton.AnchorBounds.Height) /2f;
            trashButton.onClick += Trash;
            _footerContainer.AddChild(trashButton);

            _fullfillButton = CreateFullfillButton();
            // Right-aligned, then pushed _bgMargins past the card's right edge.
            _fullfillButton.X = width - _fullfillButton.AnchorBounds.Width + _bgMargins;
            _fullfillButton.Y = (_footer - _fullfillButton.AnchorBounds.Height) / 2f;
            _fullfillButton.onClick += Fullfill;
            _footerContainer.AddChild(_fullfillButton);

            _cooldownSlider = CreateCooldownSlider();
            // Placed over the send-out button's spot, which SetContent hides while a cooldown
            // runs.
            _cooldownSlider.X = _fullfillButton.X + 50;
            _cooldownSlider.Y = _fullfillButton.Y + 55;
            _cooldownSlider.MouseEnabled = false;
            _cooldownSlider.MouseChildren = false;
            _footerContainer.AddChild(_cooldownSlider);

            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// The timer keeps ticking on its own, so it is stopped when the card leaves the stage. It
        /// is dropped too, so a later SetContent with a cooldown creates and starts a new one.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        private ProgressBar CreateCooldownSlider()
        {
            ProgressBar bar = new ProgressBar(310f, 90, 0, 1f, "Menus/assets/png/" + orders.cooldown_slider_bg, "Menus/assets/png/" + orders.cooldown_slider_fill, "Menus/assets/png/" + orders.cooldown_slider_glow, 0, 35);
            bar.SetBgColor(0x3B466C);
            bar.SetGlowColor(0x237DEC);
            // Placeholder fill; UpdateTime overwrites it as soon as SetContent starts a cooldown.
            bar.value = 0.5f;

            Textfield sendOut = new Textfield();
            sendOut.FontName = Constants.RAJDHANI_SEMIBOLD;
            sendOut.TextColor = 0x000000;
            sendOut.Align = TextFormatAlign.CENTER;
            sendOut.VAlign = TextFormatVAlign.MIDDLE;
            sendOut.FontSize = 40;
            sendOut.Width = 300;
            sendOut.Height = bar.AnchorBounds.Height;
            sendOut.Text = Game.Utils.LocStringExtensions.LocString("menu.SEND_OUT");
            bar.AddChild(sendOut);

            return bar;
        }

        private FancyButton CreateTrashButton()
        {
            BitmapBase trashcan = new BitmapBase(common.trashcan, false, 50f, 50f);
            trashcan.Width = _itemHeight;
            trashcan.Height = _itemHeight;
            BitmapBase trashcanDown = new BitmapBase(common.trashcan, false, 50f, 50f);
            trashcanDown.Width = _itemHeight;
            trashcanDown.Height = _itemHeight;
            Colorize.Tint(trashcanDown, 0x000000, 20);
            // The darkened copy serves as both the pressed image and the third state image.
            return new FancyButton(trashcan.Width, trashcan.Height, trashcan, trashcanDown, trashcanDown);
        }

        private FancyButton CreateFullfillButton()
        {
            BitmapBase fillOrderUp = new BitmapBase(common.bluebutton, false, 50f, 50f);
            BitmapBase fillOrderDown = new BitmapBase(common.bluebutton, false, 50f, 50f);
            Colorize.Tint(fillOrderDown, 0x000000, 20);

            FancyButton fullfillButton = new FancyButton(fillOrderUp.Width, fillOrderUp.Height, fillOrderUp, fillOrderDown, fillOrderDown);
            Textfield sendOut = new Textfield();
            sendOut.FontName = Constants.RAJDHANI_SEMIBOLD;
            sendOut.TextColor = 0x3A3532;
            sendOut.Align = TextFormatAlign.CENTER;
            sendOut.VAlign = TextFormatVAlign.MIDDLE;
            sendOut.FontSize = 40;
            // The label fills the whole button so the centred text sits in its middle.
            sendOut.Width = fullfillButton.AnchorBounds.Width;
            sendOut.Height = fullfillButton.AnchorBounds.Height;
            sendOut.Text = Game.Utils.LocStringExtensions.LocString("menu.SEND_OUT");
            fullfillButton.AddChild(sendOut);

            return fullfillButton;
        }

        public void SetContent(IOrder order, TimeSpan timeLeft, TimeSpan totalTime, InventoryBridge inventory, bool canFullfill)
        {
            // data and order are the same object, so the checks on data.Recipe and the loop over
            // order.Recipe read the same list.
            data = order;
            _taskName.Text = order.Character.OrderDestinationName;

            // The marker tint is the only visible sign of canFullfill; the send-out button is
            // shown or hidden by the cooldown alone.
            if (canFullfill)
            {
                Colorize.Tint(_locationMarker, 0x02E4A0);
            }
            else
            {
                Colorize.Tint(_locationMarker, 0xE98800);
            }

            //Setup timer if needed
            if (timeLeft.TotalMilliseconds > 0)
            {
                _cooldownSlider.Visible = true;
                _fullfillButton.Visible = false;
                // The end is anchored to server time now and the start is backdated by totalTime;
                // 60 s total with 15 s left puts the start 45 s ago, so the bar opens at 0.75.
                _endTime = ServerTime.Now.AddMilliseconds(timeLeft.TotalMilliseconds);
                _startTime = _endTime.AddMilliseconds(-totalTime.TotalMilliseconds);
                // A card keeps at most one timer: a repeated SetContent reuses it and only moves
                // the window, so OnTimerRefresh is subscribed once.
                if (_timer == null)
                {
                    _timer = new Timer(16);
                    _timer.Start();
                    _timer.Tick += OnTimerRefresh;
                }
                // Sets the bar at once instead of waiting for the first tick.
                UpdateTime();
            }
            else
            {
                _cooldownSlider.Visible = false;
                _fullfillButton.Visible = true;
                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }
            }

            // Old items are cleared first so repeated SetContent calls don't pile up items.
            _itemsContainer.RemoveAllChildren();

            //Temp check, because the current design for missions doesn't have items.
            if (data.Recipe == null)
            {
                // A card without items is _vMargins plus the footer, 189 high.
                ResizeWindow(_vMargins + _footer);
                return;
            }

            // Rows times 225, minus the spacing after the last row, plus the footer and both
            // margins; four items give 2 rows, so 450 - 25 + 164 + 50 = 639. An empty recipe also
            // yields 189.
            float newHeight = (float)Math.Ceiling(data.Recipe.Count / (float)_columns) *  225f - _itemsVSpacing + _footer + _vMargins*2;
            ResizeWindow(newHeight);

            // Container width minus _belowPanel, split three ways; a 1000-wide card has an 840
            // container and 230-wide items.
            float _itemWidth = (_itemsContainer.AnchorBounds.Width - _belowPanel) / _columns;

            float xPos = 0;

            // Fewer than three items are centred as a group; with three or more, xPos stays 0 and
            // a partial last row is left-aligned. In an 840 container one item starts at 420 - 115
            // = 305, two at 420 - 230 - 37.5 = 152.5.
            if(data.Recipe.Count < _columns)
            {
                xPos = _itemsContainer.AnchorBounds.Width / 2 - (_itemWidth * data.Recipe.Count) / 2 - (_itemsHSpacing * (data.Recipe.Count-1)) /2;
            }

            int index = 0;

            foreach (var entry in order.Recipe)
            {
                TruckOrderItem orderItem = new TruckOrderItem(_itemWidth, _itemHeight);
                // Each item gets the required amount and the inventory's token with the same id.
                orderItem.SetContent(entry.Token, entry.Amount, inventory.Inventory.GetToken(entry.Token.Id));
                // Column from index % 3, row from index / 3; index 4 lands in column 1 of row 1.
                orderItem.X = (_itemWidth + _itemsHSpacing) * (index % _columns) + xPos;
                orderItem.Y = 225 * (index/_columns);
                _itemsContainer.AddChild(orderItem);
                index++;
            }
        }

        private void OnTimerRefresh(object sender, EventArgs e)
        {
            UpdateTime();
        }

        private void UpdateTime()
        {
            DateTime now = ServerTime.Now;
            TimeSpan timeLeft = TimeSpan.Zero;

            TimeSpan totalTime = _endTime - _startTime;
            TimeSpan currentTime = totalTime;
            // Past the end, currentTime keeps totalTime so the bar stays full; the slider stays
            // shown and the timer keeps ticking until SetContent runs with no time left or the
            // card leaves the stage.
            if (now < _endTime)
            {
                timeLeft = _endTime - now;
                currentTime = now - _startTime;
            }

            // A zero or negative total shows a full bar rather than dividing by zero.
            _cooldownSlider.value = totalTime.TotalMilliseconds > 0 ? (float)(currentTime.TotalMilliseconds / totalTime.TotalMilliseconds) : 1;
        }

        private void ResizeWindow(float height)
        {
            // Card bounds add _belowPanel under the background, which is exactly height tall.
            AnchorBounds = new Rectangle(0, 0, AnchorBounds.Width, height + _belowPanel);
            _bg.Height = height;
            // The items background and container fill what is left above the footer; with height
            // 639 the container is 639 - 164 - 50 = 425, two rows of 225 minus one spacing, and
            // the footer starts at 475.
            _itemsBg.Height = height - _footer - _bgMargins;
            _itemsContainer.AnchorBounds = new Rectangle(0,0, _itemsContainer.AnchorBounds.Width, height- _footer - _vMargins*2);
            _footerContainer.Y = height - _footer;
        }

        private void Trash()
        {
            // Passes data as it stands at click time, the order from the latest SetContent.
            onTrash?.Invoke(data);
        }

        private void Fullfill()
        {
            onFullfill?.Invoke(data);
        }
    }
}
