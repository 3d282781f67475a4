/*
 * Draws one order slot as a card with three states: locked (ResetContent), on cooldown, and
 * available with its rewards listed (both set by SetContent). The constructor builds every layer
 * once; the state methods only toggle visibility, text and images. While an order is on cooldown,
 * a Timer created with 16 calls UpdateTime on each Tick to refresh the countdown and narrow or
 * widen the progress mask. That timer is stopped and dropped whenever the slot leaves cooldown, is
 * reset to locked, or is removed from the stage. Highlight moves the inner card to another parent
 * at a larger scale, and Release moves it back, so Release relies on Highlight having run.
 */
using Game.Utils.TokenTables;
using System;
using System.Diagnostics.CodeAnalysis;
using static Game.Data.Token;
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Game.Utils;
using UserInterface;
using UserInterface.Assets;
using UserInterface.Components.Generic;
using UserInterface.Controls;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.Orders.Truck
{
    internal class TruckOrder : Control
    {
        /// <summary>
        /// SetContent sets this to the shown order, and ResetContent clears it to null for a locked
        /// slot.
        /// </summary>
        public Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder data { get; private set; }

        public int Index = -1;

        /// <summary>
        /// Holds every visual layer, so Highlight and Release can move the whole card as one unit.
        /// </summary>
        private ContainerControl _card;
        /// <summary>
        /// Holds the header and reward rows, which are visible only for an order that is not on
        /// cooldown.
        /// </summary>
        private ContainerControl _content;
        
        /// <summary>
        /// _bg is never hidden; at most one of the locked, ready or timer backgrounds is shown over
        /// it.
        /// </summary>
        private DisplayObject _bg;
        private DisplayObject _bgLocked;

        /// <summary>
        /// The fill shows only inside _progressMask, so its visible width follows the mask's
        /// ShapeWidth.
        /// </summary>
        private BitmapBase _progressBarFill;
        private SkewedMask _progressMask;

        private DisplayObject _bgReady;
        private DisplayObject _bgTimer;

        private Textfield _number;
        private Textfield _lockLabel;

        private TextWithIcon _coins;
        private TextWithIcon _exp;
        private TextWithIcon _diamonds;
        private TextWithIcon _otherReward;

        private ContainerControl _timeContainer;
        private BitmapBase _timeIco;
        private Textfield _time;

        private DisplayObject _lock;

        private BitmapBase _locationIcon;
        
        /// <summary>
        /// This is non-null only while a cooldown is shown; the two times are copied from the order
        /// and read by UpdateTime.
        /// </summary>
        private Timer _timer;
        private DateTime _endTime;
        private DateTime _startTime;

        private const uint _readyColor = 0xFF7000;
        private const uint _normalColor = 0x275683;
        /// <summary>
        /// This is the mask width at full progress; UpdateTime multiplies it by the elapsed
        /// fraction.
        /// </summary>
        private const float _maskWidth = 178;
        private const float _headerHeight = 46;
        private const float _rewardHeight = 60;
        private const float _uniqueRewardHeight = 90;
        private const float _hPadding = 15;

        public TruckOrder(float width, float height)
        {
            Name = "TruckOrder";

            MouseChildren = false;
            AnchorBounds = new Rectangle(0, 0, width, height);
            MouseChildren = false;

            _card = new ContainerControl();
            _card.AnchorBounds = new Rectangle(0, 0, width, height);
            _card.Pivot = new Vector2(0f, height * 0.3f);
            AddChild(_card);

            // Each background is 20 larger than the card in both directions and shifted 5 left, so
            // it overhangs the card's edges.
            int bgOffset = 20;

            _bg = new NineSliceSprite("Menus/assets/png/" + orders.bg_slot_normal, width + bgOffset, height + bgOffset);
            _bg.X = -5;
            _card.AddChild(_bg);

            _bgLocked = new NineSliceSprite("Menus/assets/png/" + orders.bg_slot_locked, width + bgOffset, height + bgOffset);
            _bgLocked.X = -5;
            _card.AddChild(_bgLocked);

            _bgReady = new NineSliceSprite("Menus/assets/png/" + orders.bg_slot_ready, width + bgOffset, height + bgOffset);
            _bgReady.X = -5;
            _card.AddChild(_bgReady);

            _bgTimer = new NineSliceSprite("Menus/assets/png/" + orders.bg_slot_timer, width + bgOffset, height + bgOffset);
            _bgTimer.X = -5;
            _card.AddChild(_bgTimer);


            _timeContainer = new ContainerControl();
            _timeContainer.AnchorBounds = new Rectangle(0, 0, 160, 115);
            _card.AddChild(_timeContainer);

            // This centres the timer block in the card; for a 240-wide card, X = 120 - 80 = 40.
            _timeContainer.X = _card.AnchorBounds.Width / 2 - _timeContainer.AnchorBounds.Width / 2;
            _timeContainer.Y = _card.AnchorBounds.Height / 2 - _timeContainer.AnchorBounds.Height / 2;

            _timeIco = new BitmapBase();
            _timeIco.Img = common.icn_timer;
            _timeIco.Width = 75;
            // Copying ScaleX keeps the icon's aspect ratio after its Width is set to 75.
            _timeIco.ScaleY = _timeIco.ScaleX;
            _timeIco.X = _timeContainer.AnchorBounds.Width / 2 - _timeIco.Width / 2;
            _timeContainer.AddChild(_timeIco);

            _time = new Textfield();
            _time.Width = _timeContainer.AnchorBounds.Width;
            _time.Y = _timeIco.Y + _timeIco.Height + 10;
            _time.Height = 50;
            _time.FontSize = 35;
            _time.FontName = "rajdhani_semibold";
            _time.TextColor = 0xFFFFFF;
            _time.AntiSpillType = AntiSpillType.None;
            _time.Align = TextFormatAlign.Center;
            _time.VAlign = TextFormatVAlign.Top;
            _time.Text = "00:00:00";

            _timeContainer.AddChild(_time);


            // The fill is oversized, half transparent, ignores the mouse, and stays hidden until
            // SetContent shows a cooldown.
            _progressBarFill = new BitmapBase("Menus/assets/png/" + orders.cooldown_slider_fill, false, 50, 50);
            _progressBarFill.Width = width + 50;
            _progressBarFill.Height = height + 40;
            _progressBarFill.Alpha = 0.5f;
            _progressBarFill.MouseChildren = _progressBarFill.MouseEnabled = false;
            _progressBarFill.Visible = false;
            _card.AddChild(_progressBarFill);

            _progressMask = new SkewedMask(_maskWidth, 351, 75);
            _progressMask.X = 2;
            _progressMask.Y = 9;
            _card.AddChild(_progressMask);

            _progressBarFill.Mask = _progressMask;


            _lock = new BitmapBase(common.icon_lock, false, 50, 50);
            _lock.Width = _rewardHeight;
            _lock.Height = _rewardHeight;
            _lock.X = 98;
            _lock.Y = 130;
            // The tint uses the same grey as the lock label's text colour.
            Colorize.Tint(_lock, 0x4D5053);
            _card.AddChild(_lock);
            
       
            _lockLabel = new Textfield();
            _lockLabel.Name = "lockLabel";
            _lockLabel.Width = width - 30;
            _lockLabel.Height = 50f;
            _lockLabel.FontSize = 35;
            _lockLabel.FontName = "rajdhani_semibold";
            _lockLabel.TextColor = 0x4D5053;
            _lockLabel.AntiSpillType = AntiSpillType.None;
            _lockLabel.Align = TextFormatAlign.Center;
            _lockLabel.VAlign = TextFormatVAlign.Top;
            _lockLabel.Text = "00:00:00";
            
            _card.AddChild(_lockLabel);

            _lockLabel.X = _hPadding;
            // The label is placed from the bottom edge, 120 above it plus its own text height.
            _lockLabel.Y = AnchorBounds.Height - _lockLabel.TextHeight - 120;

            _content = new ContainerControl();
            _content.AnchorBounds = new Rectangle(0, 0, width, height);
            _card.AddChild(_content);

            _locationIcon = new BitmapBase(orders.icon_pin_blue, false, 50, 50);
            _locationIcon.Width = 53;
            _locationIcon.ScaleY = _locationIcon.ScaleX;
            _locationIcon.X = (int)(8 + 65);
            _locationIcon.Y = -5;
            _content.AddChild(_locationIcon);

            _number = new Textfield();
            // The order number starts 5 to the right of the pin and fills the rest of the width.
            _number.X = _locationIcon.X + _locationIcon.Width + 5;
            _number.Y = 20;
            _number.Width = width - _number.X;
            _number.Height = _headerHeight;
            _number.FontSize = 55;
            _number.FontName = "rajdhani_semibold";
            _number.TextColor = 0xEAECF6;
            _number.AntiSpillType = AntiSpillType.None;
            _number.Align = TextFormatAlign.Left;
            _number.VAlign = TextFormatVAlign.Center;

            _content.AddChild(_number);


            ContainerControl items = new ContainerControl();
            items.AnchorBounds = new Rectangle(0, 0, width - 30, height - _headerHeight);
            items.X = 30;
            items.Y = 100;
            _content.AddChild(items);
            
            _exp = new TextWithIcon(items.AnchorBounds.Width, _rewardHeight, "rajdhani_semibold", 48, "Menus/assets/png/newUIAssets/icons/xp_icon_64.png", _rewardHeight, 5);
            _exp.X = 25;
            _exp.SetTextColor(0x405F6A);
            items.AddChild(_exp);

            _coins = new TextWithIcon(items.AnchorBounds.Width, _rewardHeight, "rajdhani_semibold", 48, "Menus/assets/png/newUIAssets/icons/coin_icon_64.png", _rewardHeight, 5);
            _coins.X = 10;
            _coins.SetTextColor(0x405F6A);
            items.AddChild(_coins);
            
            _otherReward = new TextWithIcon(items.AnchorBounds.Width, _rewardHeight, "rajdhani_semibold", 48, "", _rewardHeight - 2 , 5);
            _otherReward.SetTextColor(0x405F6A);
            items.AddChild(_otherReward);
            
            _diamonds = new TextWithIcon(items.AnchorBounds.Width, _rewardHeight, "rajdhani_semibold", 48, "Menus/assets/png/newUIAssets/icons/cash_icon_64.png", _rewardHeight, 5);
            _diamonds.SetTextColor(0x405F6A);
            items.AddChild(_diamonds);

            // The layout is computed once here, stacking the rows with 10 spacing in the order
            // they were added: exp, coins, other reward, diamonds.
            VerticalLayout layout = new VerticalLayout();
            layout.Container = items;
            layout.VSpacing = 10;
            layout.VAnchor = VerticalAnchor.Bottom;
            layout.UpdateLayout();

            // This makes sure a running cooldown timer does not keep ticking after the card leaves
            // the stage.
            RemovedFromStage += OnRemoved;
        }

        /// <summary>
        /// After removal, the timer is only recreated by a later SetContent call on an order that
        /// is on cooldown.
        /// </summary>
        private void OnRemoved(object sender, EventArgs e)
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// All state overlays are hidden first, so nothing from the previous state (locked, ready
        /// or timer) remains before one branch turns on its own layers.
        /// </summary>
        public void SetContent(Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent.IOrder order, bool canFullfill)
        {
            data = order;
            _lock.Visible = false;
            _lockLabel.Visible = false;
            _bgLocked.Visible = false;
            _bgReady.Visible = false;
            _bgTimer.Visible = false;

            if (order.IsOnCooldown)
            {   
                _bgTimer.Visible = true;
                _timeContainer.Visible = true;
                _progressBarFill.Visible = true;
                _content.Visible = false;
                _endTime = order.EndTime;
                _startTime = order.StartTime;
                // A timer is created only if none exists, so repeated cooldown calls never attach
                // a second Tick handler.
                if (_timer == null)
                {
                    _timer = new Timer(16);
                    _timer.Start();
                    _timer.Tick += OnTimerRefresh;
                }
                // Calling this immediately shows the correct time and progress before the first
                // tick arrives.
                UpdateTime();
            }
            else
            {
                _content.Visible = true;
                _timeContainer.Visible = false;
                _progressBarFill.Visible = false;

                if (_timer != null)
                {
                    _timer.Stop();
                    _timer = null;
                }

                // The order index is shown 1-based; Index 0 displays as "1".
                _number.Text = (order.Index + 1).ToString();

                // Every row is reset to "0", and the optional rows are hidden, so amounts from a
                // previously shown order never carry over.
                _coins.SetText("0", 200 * 10);
                _exp.SetText("0", 200 * 10);
                _diamonds.SetText("0", 200 * 10);
                _diamonds.Visible = false;
                _otherReward.SetText("0", 200 * 10);
                _otherReward.Visible = false;

                // A fulfillable order gets the ready colour, the orange pin and the ready
                // background; otherwise it gets the normal colour and the blue pin.
                if (canFullfill)
                {
                    _number.TextColor = _readyColor;
                    _bgReady.Visible = true;
                    _locationIcon.Img = orders.icon_pin_orange;
                }
                else
                {
                    _number.TextColor = _normalColor;

                    _locationIcon.Img = orders.icon_pin_blue;

                    _bgReady.Visible = false;
                }

                // Width is set again after the image swap, so the pin stays 53 wide with
                // proportional height.
                _locationIcon.Width = 53;
                _locationIcon.ScaleY = _locationIcon.ScaleX;

                // With no rewards, the card keeps the zeros set above.
                if (order.Rewards == null)
                    return;

                // Rewards are matched by token ID. A repeated known token overwrites the earlier
                // amount. Only the first unmatched token fills _otherReward; later ones are
                // skipped because the row is already visible.
                foreach (ITokenTableEntry entry in order.Rewards)
                {
                    if (entry.Token.ID == SCToken.ID)
                    {
                        _coins.SetText(entry.Amount.ToString(), 200 * 10);
                    }
                    else if (entry.Token.ID == PrimaryXPToken.ID)
                    {
                        _exp.SetText(entry.Amount.ToString(), 200 * 10);
                    }
                    else if (entry.Token.ID == HCToken.ID)
                    {
                        // The diamonds row appears only for a non-zero amount.
                        _diamonds.Visible = entry.Amount != 0;
                        _diamonds.SetText(entry.Amount.ToString(), 200 * 10);
                    }
                    else if(!_otherReward.Visible)
                    {
                        _otherReward.SetIcon(entry.Token.ProductionWheelIcon);
                        _otherReward.SetText(entry.Amount.ToString(), 200 * 10);
                        _otherReward.Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Puts the slot into the locked state: it drops the order, shows the lock and the
        /// localized unlock-level text, and stops any cooldown timer.
        /// </summary>
        public void ResetContent(int lockLevel)
        {
            data = null;
            _content.Visible = false;
            _timeContainer.Visible = false;
            _progressBarFill.Visible = false;
            _bgReady.Visible = false;
            _bgTimer.Visible = false;

            _lock.Visible = true;
            _lockLabel.Visible = true;
            _lockLabel.Text = "menu.RECIPE_INFO_UNLOCK_AT_LEVEL".LocString(lockLevel);

            _bgLocked.Visible = true;
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// The card is drawn at this control's X and Y inside newParent, so it lines up only if
        /// newParent uses the same coordinates as this control's parent.
        /// </summary>
        public void Highlight(DisplayObjectContainer newParent)
        {
            RemoveChild(_card);
            newParent.AddChild(_card);
            _card.ScaleX = 1.08f;
            _card.ScaleY = 1.08f;
            _card.X = X;
            _card.Y = Y;
        }

        /// <summary>
        /// This uses _card.Parent, so the card must still be attached somewhere, normally to the
        /// parent given to Highlight.
        /// </summary>
        public void Release()
        {
            _card.Parent.RemoveChild(_card);
            AddChild(_card);
            _card.ScaleX = 1;
            _card.ScaleY = 1;
            _card.X = 0;
            _card.Y = 0;
        }

        private void OnTimerRefresh(object sender, EventArgs e)
        {
            UpdateTime();
        }

        /// <summary>
        /// Progress is elapsed over total time. For a start at 10:00, an end at 10:10 and now at
        /// 10:04, s = 240000 / 600000 = 0.4, ShapeWidth = 71.2, and 6 minutes remain.
        /// </summary>
        private void UpdateTime()
        {
            DateTime now = ServerTime.Now;
            TimeSpan remainingTimeSpan = TimeSpan.Zero;
            TimeSpan timerTotalTimeSpan = _endTime - _startTime;
            TimeSpan loadingTimeSpan = timerTotalTimeSpan;

            // Once now reaches _endTime, remaining stays zero and elapsed equals the total, so s
            // is 1 and the mask is full width.
            if (now < _endTime)
            {
                remainingTimeSpan = _endTime - now;
                loadingTimeSpan = now - _startTime;
            }
            // A zero or negative total duration skips the division and shows full progress.
            float s = timerTotalTimeSpan.TotalMilliseconds > 0 ? (float)(loadingTimeSpan.TotalMilliseconds / timerTotalTimeSpan.TotalMilliseconds) : 1;
            _progressMask.ShapeWidth = _maskWidth * s;

            _time.Text = TextUtilities.LocalizedFormatTime(remainingTimeSpan);
        }
    }
}
