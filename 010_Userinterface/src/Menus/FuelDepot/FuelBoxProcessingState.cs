/*
 * Shows an order while it is being processed: the fuel reward amount, the remaining time, a skip
 * button with its cost, and a spinning loading icon. SetContent stores the order and a refresh
 * callback, centres the fuel icon and amount, then runs UpdateTime once without the callback.
 * While the end time is valid and the order cannot yet be claimed, UpdateTime keeps NeedsAdvance
 * on, so each Advance call spins the icon and refreshes the time and skip cost. Otherwise it hides
 * the time and skip button, stops Advance and, except from SetContent, invokes the refresh
 * callback so the owner can react. The skip handler is attached when the control is added to the
 * stage and detached when it is removed.
 */
using System;
using System.Linq;
using Game.Components.Gameplay.Buildings.Orders.Generic;
using Game.Utils.Extensions;
using Game.Utils.TokenTables;
using Ixtarex.Engine.UI.Controls;
using UserInterface.Config;
using UserInterface.Controls;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Utilities;
using UserInterface.Widgets;
using static Game.Components.Gameplay.Buildings.Orders.Generic.OrderComponent;

namespace UserInterface.Menus.FuelDepot
{
    public class FuelBoxProcessingState : ContainerControl
    {
        public delegate void OnSkip(IOrder order);

        private IOrder _order;

        
        
        /// <summary>
        /// Set by SetContent and invoked by UpdateTime once the order leaves the timed state.
        /// </summary>
        private Action _forceRefresh;

        /// <summary>
        /// Each access looks up the child by name again; a missing child or one of another type
        /// yields null.
        /// </summary>
        private BitmapBase _loadingIcco => GetChildByName("LoadingWheel") as BitmapBase;

        private BitmapBase _timeIco => GetChildByName("TimeIco") as BitmapBase;

        private BitmapBase _fuelIco => GetChildByName("FuelIco") as BitmapBase;

        private TextBase _fuelQuantity => GetChildByName("FuelQuantity") as TextBase;

        private TextBase _timeText => GetChildByName("TimeText") as TextBase;

        public OnSkip Skip;

        private IAPButton _skipButton => GetChildByName("SkipButton") as IAPButton;

        private TextBase _processingLabel => GetChildByName("ProcessingLabel") as TextBase;

        /// <summary>
        /// Added to RotationZ on every Advance call without scaling by dt, so the spin speed
        /// follows the call rate.
        /// </summary>
        private float _rotationSpeed = 4f;
        
        public FuelBoxProcessingState()
        {
            AddedToStage += Init;
            RemovedFromStage += Destroy;
        }

        private void Destroy(object sender, EventArgs e)
        {
            _skipButton.onClick -= OnClickSkip;
            // Turns off Advance after removal, so a detached control stops updating.
            NeedsAdvance = false;
        }

        private void Init(object sender, EventArgs e)
        {
            _skipButton.onClick   += OnClickSkip;
            // A centred pivot makes the wheel turn around its middle instead of a corner.
            _loadingIcco.NormalizedPivot = new Ixtarex.Engine.Vector2(0.5f, 0.5f);
        }

        public void SetContent(IOrder order, Action forceRefresh)
        {
            _forceRefresh = forceRefresh;
            _order = order;

            // Only the first fuel reward is shown; with none, the quantity text keeps whatever it
            // held before.
            var fuelReward = _order.Rewards.Where(rd => rd.Token.Id == Constants.CURRENCYID_FUEL).FirstOrDefault();

            if (fuelReward != null)
            {
                _fuelQuantity.Text = "x"+fuelReward.Amount;
            }

            // Total width is icon plus a 10 gap plus text: icon 40 and text 30 give 80, so in a
            // 200-wide bound the icon sits at 60 and the text at 110.
            var sec = _fuelIco.Width+10 + _fuelQuantity.TextWidth;

            _fuelIco.X = AnchorBounds.Width * 0.5f - sec * 0.5f;
            _fuelQuantity.X = _fuelIco.X+ _fuelIco.Width+10;

            // Passing false keeps the first check from firing the refresh callback, even for an
            // order that is already finished.
            UpdateTime(false);
        }

        private void OnClickSkip()
        {
            Skip?.Invoke(_order);
        }

        public override void Advance(ref TimeSpan dt)
        {
            base.Advance(ref dt);

            _loadingIcco.RotationZ += +_rotationSpeed;

            UpdateTime();
        }

        private void UpdateTime(bool canRefresh = true)
        {
            // Only the concrete Order exposes CanBeClaimed; any other IOrder counts as not
            // claimable.
            Order truck = _order as Order;
            
            bool canBeClayimed = truck?.CanBeClaimed ?? false;

            if (_order.EndTime.IsValid() && !canBeClayimed)
            {
                _timeText.Visible = true;
                _skipButton.Visible = true;

                _timeText.Text = MenuUtils.GetOrderTime(_order);

                AlignTime();

                UpdateSkipCost();
                
                NeedsAdvance = true;
            }
            else
            {
                // The callback fires on every call that lands here with refresh enabled.
                if (canRefresh)
                    _forceRefresh?.Invoke();

                _skipButton.Visible   = false;
                NeedsAdvance          = false;
                _timeText.Visible     = false;
            }
        }

        private void AlignTime()
        {
            var w =  _timeIco.Width + 10f +_timeText.TextWidth;
            
            _timeIco.X = AnchorBounds.Width   * 0.5f -w * 0.5f;
            _timeText.X = _timeIco.X + _timeIco.Width + 10f;
        }

        private void UpdateSkipCost()
        {
            var skipCost = _order.Owner.GetOrderSkipCost(_order);
            // The price and free labels are looked up by name inside the button's extra content.
            var payAmount = ((ContainerControl)_skipButton.Button.additionalContent).GetChildByName("payAmount") as TextWithIcon;
            var freeLabel = ((ContainerControl)_skipButton.Button.additionalContent).GetChildByName("freeLabel");

            // Both are hidden first, so a null skip cost leaves neither visible.
            payAmount.Visible = false;
            freeLabel.Visible = false;

            if (skipCost != null)
            {
                // Only the first cost entry is read: a positive amount shows the price, zero or
                // less shows the free label.
                if (skipCost.ElementAt(0).Amount > 0)
                {
                    payAmount.Visible = true;
                    payAmount.SetText(skipCost.ElementAt(0).Amount.ToString());
                }
                else
                {
                    freeLabel.Visible = true;
                }
            }
        }
    }
}
