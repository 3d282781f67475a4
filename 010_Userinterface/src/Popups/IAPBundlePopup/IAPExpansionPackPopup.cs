/*
 * Fills a timed offer popup with a random offer number, price, quantity and countdown, then ticks
 * that countdown down on each Advance until it reaches zero. The labels and the purchase button
 * are looked up by name in the TopBarWindow content on every access. Init sizes the popup to that
 * window and hooks the purchase button, and Destroy unhooks it. Advance only counts down after
 * SetContent has set _timeLeft, because a zero value stops ticking at once.
 */
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Controls;
using System;
using System.Collections.Generic;
using UserInterface.Controls;
using UserInterface.Widgets;
using Game.Utils;
using UserInterface.Widgets.FlatGrey;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Game.Components.CRM;
using UserInterface.Utilities;
using UserInterface.Popups.IAPBundlePopup.Component;

namespace UserInterface.Popups.IAPBundlePopup
{
    [UIAsset("Menus/UITemplates/popup/crm/storage_upgrade_pack_base_template.ui"), Ixtarex.Engine.UI.Flash.Display.UIDesignerAttribute("D:\\projects\\grease\\local_game\\UserInterface\\Popups\\IAPBundlePopup\\IAPExpansionPackPopup.cs", "", 17)]
    public class IAPExpansionPackPopup : IAPPopupContentBase
    {
        /// <summary>
        /// Each read searches the window content by name again, and the as-cast gives null when the
        /// child is not a TextBase.
        /// </summary>
        UserInterface.Controls.TextBase _title => TopBarWindow.content.GetChildByName("Title") as UserInterface.Controls.TextBase;
        UserInterface.Controls.TextBase _price => TopBarWindow.content.GetChildByName("PriceLabel") as UserInterface.Controls.TextBase;
        UserInterface.Controls.TextBase _quantity => TopBarWindow.content.GetChildByName("QuantityLabel") as UserInterface.Controls.TextBase;
        UserInterface.Controls.TextBase _timelabel => TopBarWindow.content.GetChildByName("Timelabel") as UserInterface.Controls.TextBase;
        /// <summary>
        /// The clickable FancyButton is the Button held by the IAPButton child, not the child
        /// itself.
        /// </summary>
        FancyButton _purchaseButton => (TopBarWindow.content.GetChildByName("PurchaseButton") as IAPButton).Button;

        /// <summary>
        /// Remaining countdown time; it keeps its default of zero until SetContent runs.
        /// </summary>
        System.TimeSpan _timeLeft;
        UserInterface.Widgets.FlatGrey.TopBarWindow TopBarWindow;
        public IAPExpansionPackPopup()
        {
        }

        public override void SetContent(List<GameBundleItemData> dataList)
        {
            base.SetContent(dataList);

            System.Random random = new System.Random();
            // The upper bounds of Random.Next are exclusive, so offerId is 1 to 11, quantity 1 to
            // 6 and secondsLeft 600 to 9998. For example, offerId 7 gives the title "THIS IS OFFER
            // #7" and the price "$7.00".
            int offerId = random.Next(1, 12);
            int quantity = random.Next(1, 7);
            int secondsLeft = random.Next(600, 9999);

            TopBarWindow.SetTitle("THIS IS OFFER #" + offerId.ToString());
            (_purchaseButton.additionalContent.GetChildByName("Label") as Textfield).Text = "PURCHASE";
            ((Textfield)_title).Text = "THIS IS OFFER #" + offerId.ToString();
            ((Textfield)_price).Text = "$" + offerId.ToString() + ".00";
            ((Textfield)_quantity).Text = "X" + quantity.ToString();
            _timeLeft = System.TimeSpan.FromSeconds(secondsLeft);

            string[] representations = { "D", "H", "M", "S" };
            // The time is passed in milliseconds with day, hour, minute and second unit keys. For
            // example, 3725 seconds is 1 h 2 min 5 s.
            _timelabel.HtmlText = LocStringExtensions.LocString("menu.TIME_LEFT", new object[] { TextUtilities.FormatTime(Time.FromMilliseconds((float)_timeLeft.TotalMilliseconds), representations, true) });
            // This is always true for the random range above, so the countdown always starts.
            if (_timeLeft.TotalSeconds > 0)
            {
                NeedsAdvance = true;
            }
        }
        public override void Advance(ref System.TimeSpan dt)
        {
            base.Advance(ref dt);
            // Ticking stays on by default and is switched off only once the remaining time is at
            // or below zero.
            NeedsAdvance = true;

            if (_timeLeft.TotalSeconds > 0)
            {
                // On the frame that crosses zero, RefreshTime turns ticking off and leaves the
                // last positive time in the label.
                _timeLeft -= dt;
                RefreshTime();
            }
            else
            {
                NeedsAdvance = false;
            }
        }
        private void RefreshTime()
        {
            if (_timeLeft.TotalSeconds > 0)
            {
                string[] representations = { "D", "H", "M", "S" };
                _timelabel.HtmlText = LocStringExtensions.LocString("menu.TIME_LEFT", new object[] { TextUtilities.FormatTime(Time.FromMilliseconds((float)_timeLeft.TotalMilliseconds), representations, true) });
            }
            else
            {
                NeedsAdvance = false;
            }
        }

        protected override void Init(object sender, EventArgs e)
        {
            base.Init(sender, e);
            // The popup's bounds take the window's width and height, placed at the origin.
            AnchorBounds = new Rectangle(0, 0, TopBarWindow.AnchorBounds.Width, TopBarWindow.AnchorBounds.Height);
            _purchaseButton.onClick += OnPurchase;
        }

        protected override void Destroy(object sender, EventArgs e)
        {
            base.Destroy(sender, e);
            _purchaseButton.onClick -= OnPurchase;
        }


        private void OnPurchase()
        {
        }
        protected override FancyButton GetCloseButton()
        {
            return TopBarWindow.closeButton;
        }
        private void InitializeEvents()
        {
        }

    }
}
