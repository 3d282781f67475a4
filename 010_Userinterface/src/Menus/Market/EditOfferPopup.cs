/*
 * Shows a modal popup for one market sale offer, where the player can remove the offer or
 * advertise it. The constructor builds a dimmed full-stage blocker, a centred window, a
 * non-interactive preview of the offer and a darker strip holding the delete, advertise and skip
 * buttons, then positions them all in AlignAssets. Show fills the preview and picks which controls
 * appear in the left slot: a disabled, tinted advertise button for advertised offers, a skip
 * button with a countdown while free advertising is pending, or the plain advertise button.
 * Removal and advertising are reported through events carrying the slot index, raised only after
 * the popup closes itself.
 */
using System;
using Game;
using Game.Components;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Widgets;
using UserInterface.Utilities;
using UserInterface.Bridges;
using UserInterface.Bridges.Market;
using UserInterface.Popups;

namespace UserInterface.Menus.Market
{
    internal class EditOfferPopup : Control, IFastAccess
    {
        /// <summary>
        /// Price label inside the delete button, received through CreatePayButton's out parameter.
        /// </summary>
        private TextWithIcon _deletePrice;
        private FancyButton btn_delete;
        private FancyButton btn_advertise;
        private FancyButton btn_skip;
        /// <summary>
        /// Price label of the skip button, received through CreateSkipButton's out parameter and
        /// set to the advertise cost.
        /// </summary>
        private TextWithIcon _payAmount;
        private Textfield _freelabel;
        private UserInterface.Controls.TextBase txt_freeAddTimer;
        private MarketSlotView _marketSlot;
        /// <summary>
        /// Slot of the offer passed to Show, sent in both events and compared in OnSoldOffer.
        /// </summary>
        private int _slotIndex;
        /// <summary>
        /// Offer passed to the last successful Show; OnAdvertiseOffer reads its Advertised flag.
        /// </summary>
        private Bridges.Market.Offer _offer;

        private RectangleSprite _blocker;
        private UserInterface.Widgets.FlatGrey.TopBarWindow _window;
        /// <summary>
        /// Created by Show only while free advertising is still pending; Close unsubscribes from it
        /// and sets it back to null.
        /// </summary>
        private Timer _freeAddTimer;
        private Rectangle _stageBounds;
        private Sprite _darkBlock;

        /// <summary>
        /// Looked up on every access through the stage root; the null-conditional makes it null
        /// when the root lookup returns null, which OnFreeAddTimerEvent covers with its ??
        /// fallback.
        /// </summary>
        private UserInterface.Bridges.MarketBridge MarketBridge { get { return UserInterface.Utilities.DisplayObjectUtilities.GetRoot(base.Stage)?.GetBridge<UserInterface.Bridges.MarketBridge>(); } }

        public event RemoveOfferDelegate RemoveOffer;
        public event AdvertiseOfferDelegate AdvertiseOffer;

        public EditOfferPopup(Rectangle stageBounds)
        {
            _stageBounds = stageBounds;
            // The blocker spans the whole stage at 35% black, and tapping it closes the popup (see
            // the TouchTap subscription below).
            _blocker = new RectangleSprite(stageBounds, Ixtarex.Engine.Color32.Black, Ixtarex.Engine.Color32.Black, 1f, -1f, -1f);
            _blocker.Alpha = 0.35f;

            AddChild(_blocker);

            _window = new UserInterface.Widgets.FlatGrey.TopBarWindow(Game.Utils.LocStringExtensions.LocString("menu.EDIT_SALE"), UserInterface.Widgets.FlatGrey.TopBarWindow.Style.MediumMenu);

            _window.AnchorReference = AnchorReference.Parent;

            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.CENTER;
            AddChild(_window);
            _window.closeButton.onClick += Close;

            // The strip takes the window's full width and 24% of its height, e.g. 144 for a
            // 600-high window. It is pinned to the bottom of the content and centred horizontally,
            // and AlignAssets centres the buttons on it vertically.
            _darkBlock = Draw.DrawRectangle(new Rectangle(0, 0, _window.AnchorBounds.Width, _window.AnchorBounds.Height * 0.24f));

            _darkBlock.Alpha = 0.3f;

            _darkBlock.Y = _window.content.AnchorBounds.Height - _darkBlock.Height;
            _darkBlock.X = (_window.content.AnchorBounds.Width - _darkBlock.Width) / 2;

            _window.content.AddChild(_darkBlock);


            //get some leeway
            var stkWidth = _window.content.AnchorBounds.Width * .5f - 60f;
            // Each button is half the content width minus 60, e.g. 440 for 1000-wide content,
            // which leaves room for the 40 margins used in AlignAssets.
            btn_delete = CreatePayButton(stkWidth, 90, Game.Utils.LocStringExtensions.LocString("menu.REMOVE_DEAL"), out _deletePrice, "Menus/assets/png/newUIAssets/icons/cash_icon_32.png", UserInterface.Assets.common.btn_generique_red, 40, 35);
            _deletePrice.SetText(Game.Components.Market.MarketComponent.DELETE_OFFER_COST.ToString());
            _deletePrice.Icon.Y = 18;//center vertically
            btn_delete.Name = "btn_delete";
            _window.content.AddChild(btn_delete);
            btn_delete.onClick += OnRemoveOffer;

            // The skip button shares the left slot with the advertise button; Show and
            // ShowFreeAddButton make only one of them visible.
            btn_skip = UserInterface.Utilities.MenuUtils.CreateSkipButton(stkWidth, 90, out _payAmount, out _freelabel, 45, 60, 50);
            _window.content.AddChild(btn_skip);
            btn_skip.onClick += SkipTimer;

            _payAmount.SetText(Game.Components.Market.MarketComponent.ADVERTISE_COST.ToString());

            txt_freeAddTimer = new UserInterface.Controls.TextBase();
            txt_freeAddTimer.Name = "txt_freeAddTimer";
            txt_freeAddTimer.FontName = "rajdhani_semibold";
            txt_freeAddTimer.FontSize = 40;
            txt_freeAddTimer.TextColor = 0xB8F1FF;
            txt_freeAddTimer.Width = stkWidth;
            txt_freeAddTimer.Align = TextFormatAlign.CENTER;
            txt_freeAddTimer.VAlign = TextFormatVAlign.TOP;
            // Placeholder only; UpdateTimerText replaces it whenever Show or the timer makes the
            // label visible.
            txt_freeAddTimer.Text = "Free add in 10s";
            _window.content.AddChild(txt_freeAddTimer);
            txt_freeAddTimer.Visible = false;

            _marketSlot = new MarketSlotView();
            // The preview is display-only, so taps pass through it instead of reaching the slot
            // view.
            _marketSlot.MouseEnabled = _marketSlot.MouseChildren = false;
            _window.content.AddChild(_marketSlot);

            // The up state is untinted, and the pressed copy serves as both the down state and the
            // button's third state.
            var showOfferStore = CreateAdvertiseToggleState(stkWidth, 90, UserInterface.Assets.market.icon_advertized, false, true);
            var hideOfferStore = CreateAdvertiseToggleState(stkWidth, 90, UserInterface.Assets.market.icon_advertized, true, true);

            btn_advertise = new FancyButton(showOfferStore.Width, showOfferStore.Height, showOfferStore, hideOfferStore, hideOfferStore, 0, null);
            btn_advertise.Name = "btn_advertise";
            _window.content.AddChild(btn_advertise);
            btn_advertise.onClick += OnAdvertiseOffer;

            _blocker.TouchTap += OnTapBlocker;

            // Must run last, because the positions depend on the sizes of the strip, the slot view
            // and every button created above.
            AlignAssets();
        }


        /// <summary>
        /// Only asks the bridge to skip and changes no controls here; the countdown switches only
        /// when OnFreeAddTimerEvent next reads a non-positive time.
        /// </summary>
        private void SkipTimer()
        {
            var root = Utilities.DisplayObjectUtilities.GetRoot(Stage);
            var bridge = root.GetBridge<UserInterface.Bridges.MarketBridge>();
            bridge.SkipAddTimer();
        }

        private void OnTapBlocker(object sender, TouchEventArgs touchEvent)
        {
            Close();
        }

        /// <summary>
        /// The slot view fills the content height above the strip minus 50, and ScaleX is copied
        /// from ScaleY to keep its proportions. It is then centred, raised by the top bar's height.
        /// Advertise and skip both sit at X 40 because only one is visible. Delete is right-aligned
        /// 40 from the edge. All three are centred on the strip and lowered by 10. The countdown
        /// label is centred over the advertise button and placed just above it.
        /// </summary>
        private void AlignAssets()
        {
            _marketSlot.Height = _window.content.AnchorBounds.Height - _darkBlock.Height - 50;
            _marketSlot.ScaleX = _marketSlot.ScaleY;
            _marketSlot.X = _window.content.AnchorBounds.Width * 0.5f - _marketSlot.AnchorBounds.Width * 0.5f;
            _marketSlot.Y = _window.content.AnchorBounds.Height * 0.5f - _marketSlot.AnchorBounds.Height * 0.5f - _window.topBar.AnchorBounds.Height;

            btn_advertise.X = 40;
            btn_advertise.Y = _darkBlock.Y + _darkBlock.Height * 0.5f - btn_advertise.AnchorBounds.Height * 0.5f + 10;

            btn_skip.X = 40;
            btn_skip.Y = _darkBlock.Y + _darkBlock.Height * 0.5f - btn_skip.AnchorBounds.Height * 0.5f + 10;

            btn_delete.X = _window.content.AnchorBounds.Width - btn_delete.AnchorBounds.Width - 40;
            btn_delete.Y = _darkBlock.Y + _darkBlock.Height * 0.5f - btn_delete.AnchorBounds.Height * 0.5f + 10;

            txt_freeAddTimer.X = btn_advertise.X + btn_advertise.AnchorBounds.Width * 0.5f - txt_freeAddTimer.Width * 0.5f;
            txt_freeAddTimer.Y = btn_advertise.Y - txt_freeAddTimer.Height;
        }

        /// <summary>
        /// After the base disposal, Close hides the popup and unsubscribes from the countdown
        /// timer.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Close();
        }

        /// <summary>
        /// Closes before raising, so handlers see the popup already hidden.
        /// </summary>
        public void OnRemoveOffer()
        {
            Close();
            RemoveOffer?.Invoke(this, new RemoveOfferEventArgs(_slotIndex));
        }

        /// <summary>
        /// Does nothing for an offer that is already advertised; Show also disables the button in
        /// that case.
        /// </summary>
        public void OnAdvertiseOffer()
        {
            if (!_offer.Advertised)
            {
                Close();
                AdvertiseOffer?.Invoke(this, new AdvertiseOfferEventArgs(_slotIndex));
            }
        }

        /// <summary>
        /// Sales of other slots are ignored; the popup closes only when the offer it shows is sold.
        /// </summary>
        public void OnSoldOffer(int slotIndex)
        {
            if (slotIndex == _slotIndex)
            {
                Close();
            }
        }

        /// <summary>
        /// Unsubscribing and clearing the timer stops ticks from updating this popup, and the next
        /// pending Show creates a fresh timer.
        /// </summary>
        private void Close()
        {
            Visible = false;

            if (_freeAddTimer != null)
            {
                _freeAddTimer.Tick -= OnFreeAddTimerEvent;
                _freeAddTimer = null;
            }
        }

        /// <summary>
        /// A null offer is ignored, leaving the popup in its previous state. The advertise button
        /// is reset to enabled and untinted before the branches run, because an earlier Show may
        /// have disabled it. A positive time from the bridge shows the skip button and countdown
        /// and starts the timer. Zero or less goes straight to the advertise button.
        /// </summary>
        public void Show(int slotIndex, Bridges.Market.Offer offer)
        {
            if (offer != null)
            {
                _offer = offer;

                // A fresh slot marked Unlocked wraps the offer only for the preview.
                MarketSlot slot = new MarketSlot();
                slot.offer = _offer;
                slot.state = MarketSlotState.Unlocked;
                _marketSlot.SetContent(slot, false);

                _slotIndex = slotIndex;
                Visible = true;

                btn_advertise.Visible = true;
                btn_advertise.MouseEnabled = btn_advertise.MouseChildren = true;
                btn_advertise.ClearColorTransform();
                if (_offer.Advertised)
                {
                    btn_advertise.MouseEnabled = btn_advertise.MouseChildren = false;
                    btn_advertise.Tint(0, 40);
                    btn_skip.Visible = false;
                    txt_freeAddTimer.Visible = false;
                }
                else
                {
                    var timeUntilFree = MarketBridge.GetTimeUntilFreeAdvertise();
                    if (timeUntilFree > 0)
                    {
                        btn_skip.Visible = true;
                        btn_advertise.Visible = false;
                        txt_freeAddTimer.Visible = true;
                        UpdateTimerText(timeUntilFree);
                        _freeAddTimer = new Timer(1000);
                        _freeAddTimer.Tick += OnFreeAddTimerEvent;
                        _freeAddTimer.Start();
                    }
                    else
                    {
                        ShowFreeAddButton();
                    }
                }
            }
        }

        /// <summary>
        /// Puts the advertise button back in the left slot and hides both the countdown and the
        /// skip button.
        /// </summary>
        public void ShowFreeAddButton()
        {
            txt_freeAddTimer.Visible = false;
            btn_skip.Visible = false;
            btn_advertise.Visible = true;
        }

        /// <summary>
        /// Times are in seconds. At 60 or more they split into minutes and remaining seconds, e.g.
        /// 125 gives 2 and 5 for the minute string. Below that only seconds are passed, e.g. 45.
        /// </summary>
        private void UpdateTimerText(int timeUntilFreeAdd)
        {
            if (timeUntilFreeAdd >= 60)
            {
                txt_freeAddTimer.Text = Game.Utils.LocStringExtensions.LocString("menu.FREE_ADD_IN_MIN", new object[]{ timeUntilFreeAdd / 60, timeUntilFreeAdd % 60 });
            }
            else
            {
                txt_freeAddTimer.Text = Game.Utils.LocStringExtensions.LocString("menu.FREE_ADD_IN_SEC", new object[]{ timeUntilFreeAdd });
            }
        }

        /// <summary>
        /// A missing bridge counts as 0, which ends the countdown. At zero, any
        /// insufficient-resources popup in either the normal or the overlay slot is hidden, but
        /// only while this popup is on a stage. Then the advertise button is shown and the timer
        /// stops. The stopped timer stays assigned until Close clears it.
        /// </summary>
        public void OnFreeAddTimerEvent(object sender, EventArgs args)
        {
            int timeUntilFreeAdd = MarketBridge?.GetTimeUntilFreeAdvertise() ?? 0;
            if (timeUntilFreeAdd <= 0)
            {
                if (Stage != null)
                {
                    var popupManager = Utilities.DisplayObjectUtilities.GetRoot(Stage).PopupManager;
                    if (popupManager.CurrentPopup != null && popupManager.CurrentPopup is UserInterface.Popups.InsufficientResourcesPopup)
                    {
                        popupManager.CurrentPopup.Hide();
                    }

                    if (popupManager.CurrentOverlayPopup != null && popupManager.CurrentOverlayPopup is UserInterface.Popups.InsufficientResourcesPopup)
                    {
                        popupManager.CurrentOverlayPopup.Hide();
                    }
                }
                ShowFreeAddButton();
                _freeAddTimer.Stop();
            }
            else
            {
                UpdateTimerText(timeUntilFreeAdd);
            }
        }

        /// <summary>
        /// Builds a button from two nine-slice copies of the background under "Menus/assets/png/",
        /// with the down state tinted 20%. The label always uses font size 40 and is left-aligned
        /// at X 50. fontSize only affects the price, which is right-aligned over the full width and
        /// shifted 45 left. Its icon is height minus iconOffsetSize, e.g. 90 - 35 = 55 for the
        /// delete button. The price reads "0" until the caller sets it.
        /// </summary>
        public static FancyButton CreatePayButton(float width, float height, string text, out TextWithIcon payAmount, string icon, string bg = "common/btn_generique_green.png", int fontSize = 40, float iconOffsetSize = 30f)
        {
            var upState = new NineSliceSprite("Menus/assets/png/" + bg, width, height, 0, 23, 0, 23);
            var downState = new NineSliceSprite("Menus/assets/png/" + bg, width, height, 0, 23, 0, 23);
            downState.Tint(0, 0.2f);

            FancyButton button = new FancyButton(upState.Width, upState.Height, upState, downState, downState, 0, new FancyButton.TapAnimationParams());
            button.AnchorBounds = new Rectangle(0, 0, upState.Width, upState.Height);

            var txt_btn = new UserInterface.Controls.TextBase();
            txt_btn.Name = "label";
            txt_btn.FontName = "rajdhani_semibold";
            txt_btn.FontSize = 40;
            txt_btn.TextColor = 0x181F2A;
            txt_btn.Width = width;
            txt_btn.Height = height;
            txt_btn.X = 50;
            txt_btn.Align = TextFormatAlign.LEFT;
            txt_btn.VAlign = TextFormatVAlign.MIDDLE;
            txt_btn.Text = text;
            button.additionalContent.AddChild(txt_btn);

            payAmount = new TextWithIcon(button.AnchorBounds.Width, button.AnchorBounds.Height, "rajdhani_semibold",
                fontSize, icon, height - iconOffsetSize, 5, TextFormatAlign.RIGHT, TextFormatVAlign.MIDDLE , true);
            payAmount.X = -45;
            payAmount.SetTextColor(0x34424E);
            payAmount.SetText("0");
            button.additionalContent.AddChild(payAmount);

            return button;
        }

        /// <summary>
        /// Builds one visual state of the advertise button: a green nine-slice base, tinted 20%
        /// when pressed, a 60 by 60 icon at (30, 17) and a centred caption shifted 20 to the right.
        /// </summary>
        private ContainerControl CreateAdvertiseToggleState(float width, float height, string icon, bool pressed, bool selected)
        {
            ContainerControl container = new ContainerControl();
            container.AnchorBounds = new Rectangle(0, 0, width, height);
            string color = UserInterface.Assets.common.btn_generique_green;
            var base_image = new NineSliceSprite("Menus/assets/png/" + color, width, height, 0, 25, 0, 25);
            if (pressed)
            {
                base_image.Tint(0, 0.2f);
            }

            container.AddChild(base_image);

            var burger_icon = new UserInterface.Controls.BitmapBase(icon, false, 50, 50);
            burger_icon.Height = burger_icon.Width = 60;
            burger_icon.X = 30;
            burger_icon.Y = 17;
            container.AddChild(burger_icon);

            Textfield checkbox_txt = new Textfield();
            checkbox_txt.Width = width;
            checkbox_txt.Height = height;
            checkbox_txt.FontName = "rajdhani_semibold";
            checkbox_txt.TextColor = 0x3A3532;
            checkbox_txt.Align = TextFormatAlign.CENTER;
            checkbox_txt.VAlign = TextFormatVAlign.MIDDLE;
            checkbox_txt.FontSize = 40;
            checkbox_txt.Text = Game.Utils.LocStringExtensions.LocString("menu.ADVERTISE_CAPS");
            container.AddChild(checkbox_txt);
            checkbox_txt.X = 20;
            return container;
        }
    }
}
