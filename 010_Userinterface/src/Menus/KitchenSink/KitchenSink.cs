/*
 * Builds a test menu screen with a translucent green backdrop, a full-width window, and a
 * container below the HUD top bar that holds a close button and a templated box of IAP buttons.
 * Further buttons are anchored to the viewport: a pause button, quit and go buttons that both step
 * a state index round a list of three names, and a pay button that opens a shop popup. Tapping an
 * IAP button flips its interactable flag, and the close button pops this menu off the stack. Pedal
 * handlers press and release two pedal assets, and drag handlers make an image follow the finger
 * from a grab until the touch ends.
 */
using Ixtarex.Aspects;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Media;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.VFX;
using UserInterface.Assets;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Racing.Components;
using UserInterface.Popups;
using UserInterface.Popups.IAPBundlePopup;
using UserInterface.Popups.IAPBundlePopup.Component;
using UserInterface.Widgets;
using UserInterface.Widgets.FullWidthWindow;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Utilities;
using Game.Utils;

namespace UserInterface.Menus.KitchenSink
{
    public class KitchenSink : MenuBase
    {
        private ContainerControl _mainContainer;
        private HorizontalLayout _mainlayout;
        private bool _pedalShown = true;
        private BitmapBase _tokenImg;
        private PedalAssetV3 _test;
        private PedalAssetV3 _test2;
        private WorldDisplay _3dCharHolder;
        private VFX _3dChar;
        /// <summary>
        /// The three state names that _currentState walks through.
        /// </summary>
        private List<string> _stateList = new List<string> { "metal_box_appear", "metal_box_idle_loop", "metal_box_open" };
        /// <summary>
        /// Index into _stateList, kept between 0 and Count - 1 by clickQuit.
        /// </summary>
        private int _currentState = 0;
        private FullWidthAdaptableBaseWindow _fullWidthTest;

        public KitchenSink()
        {

        }

        protected override void Init()
        {
            base.Init();
            Rectangle viewport = LocalViewport;
            // Anchoring to the full viewport lets children anchor against the whole screen.
            AnchorBounds = viewport;

            Color32.TryParseHex("#000000", out Color32 shadowColor);
            RectangleSprite bg = new RectangleSprite(viewport, Color32.Green, shadowColor);
            bg.Alpha = 0.85f;
            AddChild(bg);

            _fullWidthTest = DisplayObject.Create(typeof(FullWidthAdaptableBaseWindow)) as FullWidthAdaptableBaseWindow;
            AddChild(_fullWidthTest);

            _mainContainer = new ContainerControl();
            // Shrinking by the top bar height and shifting down by the same amount keeps content
            // below the HUD bar; with a 1080-high viewport and a 100-high bar, the container spans
            // y 100 to 1080.
            _mainContainer.AnchorBounds = new Rectangle(0, 0, viewport.Width, viewport.Height - HUD.HUD.topBarHeight);
            _mainContainer.Y = HUD.HUD.topBarHeight;
            AddChild(_mainContainer);

            // Arranges the container's children in a centred row spaced 150 apart, but only once
            // UpdateLayout runs.
            _mainlayout = new HorizontalLayout
            {
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.CENTER,
                HSpacing = 150,
                VSpacing = 150,
                Container = _mainContainer
            };


            FancyButton close = MenuUtils.CreateNineSliceButton(365, 75, "Menus/assets/png/" + common.btn_generique_red, "close", 40, 0x3A3532, TextFormatAlign.CENTER, "");
            close.TouchTap += OnTap;
            _mainContainer.AddChild(close);

            DisplayObjectContainer buttonContainer = DisplayObject.CreateFromFile("Menus/UITemplates/kitchenSink/button_box.ui") as DisplayObjectContainer;
            _mainContainer.AddChild(buttonContainer);

            // Only direct children of type IAPButton are picked, so the cast in the loop cannot
            // produce null.
            List<DisplayObject> buttons = buttonContainer.Children.Where(c => c is IAPButton).ToList();

            for (int i = 0; i < buttons.Count; i++)
            {
                (buttons[i] as IAPButton).Button.TouchTap += OnTapButton;
            }

            // Runs after both the close button and the button box are added, so both get placed in
            // the row.
            _mainlayout.UpdateLayout();


            FancyButton pauseBtn = MenuUtils.CreatePauseButton(300);

            AddChild(pauseBtn);
            // Anchors against the viewport rather than the parent's bounds.
            pauseBtn.AnchorReference = AnchorReference.Viewport;
            pauseBtn.HAnchor = HorizontalAnchor.CENTER;
            pauseBtn.VAnchor = VerticalAnchor.CENTER;

            FancyButton quitBtn = MenuUtils.CreatePlainColorButton(LocStringExtensions.LocString("menu.QUIT"), 34, 400, 130, -1, -1, 0xFFFFFF, 0x061A32);
            quitBtn.AnchorReference = AnchorReference.Viewport;
            quitBtn.HAnchor = HorizontalAnchor.CENTER;
            quitBtn.VAnchor = VerticalAnchor.BOTTOM;
            // The quit, go and pay buttons share the same bottom-centre anchor and differ only in
            // Padding, which is what separates them.
            quitBtn.Padding = new Borders(64, 0, 0, 0);
            quitBtn.onClick += clickQuit;
            AddChild(quitBtn);

            FancyButton goBtn = MenuUtils.CreateNewUIColorButton(LocStringExtensions.LocString("menu.GO"), 400, 80, 0xFFEA00);
            goBtn.AnchorReference = AnchorReference.Viewport;
            goBtn.HAnchor = HorizontalAnchor.CENTER;
            goBtn.VAnchor = VerticalAnchor.BOTTOM;
            goBtn.Padding = new Borders(64, 500, 0, 0);
            goBtn.onClick += clickQuit;
            AddChild(goBtn);
            (goBtn as FancyButtonAnimated).StartFocusAnimation(true);


            string iconCurr = MenuUtils.GetHtmlScaledIcon(currencies.icon_gem, 56, 16, 8);
            // Builds the pay label as a localised "1", a space, then the HTML gem icon.
            string textPrice = LocStringExtensions.LocNumber((object)"1") + " " + iconCurr;

            FancyButton buyBtn = MenuUtils.CreateNewUIPayButton(textPrice, "", 400, 80, 0x63FF58, 56);
            buyBtn.AnchorReference = AnchorReference.Viewport;
            buyBtn.HAnchor = HorizontalAnchor.CENTER;
            buyBtn.VAnchor = VerticalAnchor.BOTTOM;
            buyBtn.Padding = new Borders(250, 0, 0, 0);
            buyBtn.onClick += showPopup;
            AddChild(buyBtn);
            (buyBtn as FancyButtonAnimated).StartFocusAnimation(true);

        }

        private void showPopup()
        {
            // The shop deals popup is opened with no payload.
            PopupData data = new PopupData(typeof(IAPHCShopDealsPopup), null);
            Root.PopupManager.ShowPopup(data);
        }

        private void clickQuit()
        {

            _currentState += 1;
            // Wraps round: from index 2, adding one gives 3, which equals Count, so the index
            // returns to 0.
            if (_currentState >= _stateList.Count)
            {
                _currentState = 0;
            }
        }

        private void OnTouchEndPedal(object sender, TouchEventArgs touchEvent)
        {
            // Touch begin presses the pedal and touch end releases it while flipping the
            // highlight, so each full press toggles the highlight.
            _test.SetIsUp(true);
            _test.SetAnimHighLigth(!_test.IsHighLigthed);
        }

        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            _test.SetIsUp(false);
        }

        private void OnTouchEndPedal2(object sender, TouchEventArgs touchEvent)
        {
            _test2.SetIsUp(true);
            _test2.SetAnimHighLigth(!_test2.IsHighLigthed);
        }

        private void OnTouchBegin2(object sender, TouchEventArgs touchEvent)
        {
            _test2.SetIsUp(false);

        }

        private void OnGrab(IAPTokenView tokenView)
        {
            // Starts a drag: shows the token's icon and follows the finger until the stage reports
            // the touch ended.
            _tokenImg.Img = tokenView.Token.ProductionWheelIcon;
            _tokenImg.Visible = true;
            // Each grab adds one pair of stage handlers, and OnTouchEnd removes one pair.
            Stage.TouchMove += MoveObject;
            Stage.TouchEnd += OnTouchEnd;
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {

            Stage.TouchMove -= MoveObject;
            Stage.TouchEnd -= OnTouchEnd;
            _tokenImg.Visible = false;
        }

        private void MoveObject(object sender, TouchEventArgs touchEvent)
        {
            // The stage position is converted into parent-local coordinates because X and Y are
            // set in the parent's space.
            Vector2 touchPos = Parent.GlobalToLocal(Stage.LocalToGlobal(touchEvent.StagePos));
            // Centres the image on the finger; a 100-wide image touched at local x 300 gets X =
            // 250.
            _tokenImg.X = touchPos.X - _tokenImg.Width * 0.5f;
            _tokenImg.Y = touchPos.Y - _tokenImg.Height * 0.5f;
        }

        private void OnTapButton(object sender, TouchEventArgs touchEvent)
        {

            // CurrentTarget is the button whose handler fired, so only that button's interactable
            // flag flips.
            if (touchEvent.CurrentTarget is FancyButton)
            {
                (touchEvent.CurrentTarget as FancyButton).interactable = !(touchEvent.CurrentTarget as FancyButton).interactable;
            }
        }

        private void OnTap(object sender, TouchEventArgs touchEvent)
        {
            // Closes this screen by popping it off the menu stack.
            MenuStack.Pop();
        }
    }
}
