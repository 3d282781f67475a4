/*
 * Overlays a clan side panel on the menu below and closes it by tap or back key. Init builds a
 * full-viewport background, a container below the HUD top bar and the panel anchored bottom-right,
 * then slides the panel in. Push hooks the tap handler, reports the panel as shown and disables
 * the HUD clans button. Pop undoes these steps. AnimateOut fades the panel and pops the menu when
 * the tween ends. A flag keeps repeated close requests from starting more tweens.
 */
using System;
using Game;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Animation.Easing;
using UserInterface.Bridges;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Utilities;
using EngineOnline.OnlinePlatform;
using Game.Tutorial;
using UserInterface.Menus.Social;
using Game.Social;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.Social
{
    public class ClanSidePanelMenu : MenuBase
    {
        RectangleSprite _blackBg;
        private ClanSidePanel _panel;
        private Tween _panelAnim;
        /// <summary>
        /// Resolved from Root on each access; null while the menu has no root.
        /// </summary>
        private MenuInteractions _interactions => Root?.GetBridge<MenuInteractions>();
   
        public ClanSidePanelMenu()
        {
            // Menus below stay visible, so the panel reads as an overlay.
            IsKeepingBelowVisible = true;
        }

        protected override void Init()
        {
            base.Init();


            Rectangle bounds = LocalViewport;

            _blackBg = new RectangleSprite(LocalViewport,
                Color32.FromARGB(0xFF152E43),
                Color32.FromARGB(0xFF152E43));

            _blackBg.AnchorReference = AnchorReference.Viewport;
            _blackBg.VAnchor = VerticalAnchor.Center;
            _blackBg.HAnchor = HorizontalAnchor.Center;

            // Alpha is kept just above zero, which makes the background almost invisible. It is
            // still the control whose TouchTap closes the menu.
            _blackBg.Alpha = 0.0001f;

            AddChild(_blackBg);

            // The container starts below the HUD top bar and is shorter by its height. A viewport
            // 1080 high with a 100-pixel bar gives a container 980 high at Y + 100.
            ContainerControl panelContainer = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0, 0, bounds.Width, bounds.Height - HUD.HUD.topBarHeight),
                X = bounds.X,
                Y = bounds.Y + HUD.HUD.topBarHeight
            };
            AddChild(panelContainer);

            _panel = Create<ClanSidePanel>();
            panelContainer.AddChild(_panel);

            _panel.HAnchor = HorizontalAnchor.Right;
            _panel.VAnchor = VerticalAnchor.Bottom;
            // Init runs after the anchors are set and the panel is in its container.
            _panel.Init();


            AnimateIn();
        }

        protected override void OnFocusIn(object sender, EventArgs e)
        {
            base.OnFocusIn(sender, e);
            _panel?.RefreshInfo();
        }
        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            _blackBg.TouchTap += OnTapClose;
            _interactions?.StateChanged(MenusTypes.ClansPanel, MenuInteractions.MenuStates.Shown);

            // Finds the HUD on the menu stack and turns its clans button off while this menu is
            // shown.
            RootAction root = Root as RootAction;
            HUD.HUD hud = root.MenuStack.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
            if (hud?.ClansButton != null) hud.ClansButton.interactable = false;
        }
        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            _blackBg.TouchTap -= OnTapClose;
            _interactions?.StateChanged(MenusTypes.ClansPanel, MenuInteractions.MenuStates.Hidden);
            // Stops any running tween so it does not keep driving the panel after the pop.
            _panelAnim?.Stop();
            ResetButton();
        }

        void ResetButton() 
        {
            RootAction root = Root as RootAction;
            HUD.HUD hud = root?.MenuStack?.GetMenuByType(typeof(HUD.HUD)) as HUD.HUD;
            if (hud?.ClansButton != null)
                hud.ClansButton.interactable = true;
        }
        private void OnTapClose(object sender, TouchEventArgs touchEvent)
        {
            AnimateOut();
        }

        public override void OnBackKeyPress()
        {
            AnimateOut();
        }

        /// <summary>
        /// Slides the panel in by easing its left border from Padding.Left + 24 down to
        /// Padding.Left over 500 ms, while it fades in. With a padding of 10, the border
        /// goes 34 -&gt; 10.
        /// </summary>
        public void AnimateIn() 
        {
            Borders startBorderHide = new Borders(0, 0, 0, _panel.Padding.Left + 24);
            Borders endBorder = new Borders(0, 0, 0, _panel.Padding.Left);
            _panelAnim?.Stop();
            _panelAnim = Tween.FromTo(_panel, 500,
                new TweenProperties(null) { Ease = Easing.Quartic.EaseOut },
                new { Alpha = 0f, Padding = startBorderHide },
                new { Alpha = 1f, Padding = endBorder });
            // The slide-in has no completion action; only AnimateOut pops the menu.
            _panelAnim.OnComplete = null;
        }

        /// <summary>
        /// Once set, the flag is not cleared in this class. Only the first tap or back press starts
        /// the out animation.
        /// </summary>
        private bool _animatingOut = false;
        public void AnimateOut() 
        {
            if (_animatingOut) return;
            _animatingOut = true;

            // This is the reverse of AnimateIn. With a padding of 10 the left border goes 10 -> 34
            // while alpha goes 1 -> 0.
            Borders startBorder = new Borders(0, 0, 0, _panel.Padding.Left);
            Borders endBorderHide = new Borders(0, 0, 0, _panel.Padding.Left + 24);
            _panelAnim?.Stop();

            _panelAnim = Tween.FromTo(_panel, 500,
                new TweenProperties(null) { Ease = Easing.Quartic.EaseOut },
                new { Alpha = 1f, Padding = startBorder },
                new { Alpha = 0f, Padding = endBorderHide });
            // The pop waits for the tween to end, so the fade-out plays fully.
            _panelAnim.OnComplete = _ => MenuStack.Pop();
            // The clans button is re-enabled as soon as closing starts. ResetButton runs again in
            // OnPop.
            ResetButton();
        }
    }
}
