/*
 * Shows a modal credits window whose list of entries scrolls automatically. ElementsSetup builds a
 * dimming blocker, a screen area below the HUD top bar, a titled window and a masked,
 * vertical-only scroll pane inside it. Show stacks one CreditsEntry per table row into the pane's
 * content and starts a tween whose length grows with content height. Touching the pane pauses that
 * tween and lifting the finger resumes it. Tapping the blocker or pressing the close button hides
 * the popup.
 */
using System;
using Game.Data;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using UserInterface.Menus.HUD;
using static UserInterface.Widgets.FancyButton;
using UserInterface.Widgets.FlatGrey;
using Game.Utils;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Popups.Credits
{
    public class CreditsPopup : PopupBase
    {
        private RectangleSprite _blocker;
        private ScrollPane _scrollPane;
        private TopBarWindow _window;
        private ContainerControl _scrollPaneContent;
        private Sprite _scrollPaneBounds;

        private Tween _scrollingAnim;

        /// <summary>
        /// Space removed from the bottom of the visible scroll area, and the left inset given to
        /// each entry.
        /// </summary>
        private const float _vMargin = 25f;
        private const float _entryMargin = 40f;

        /// <summary>
        /// Together these set the scroll speed to 40 pixels per 1200 ms of tween time.
        /// </summary>
        private const float _pixelPerTime = 40f;
        private const float _time = 1200f;

        /// <summary>
        /// Delay before the scroll tween starts, and the value passed to Play when scrolling
        /// resumes after a touch.
        /// </summary>
        private const float _scrollDelay = 500f;
        private const float _pauseDelay = -1000f;

        public CreditsPopup()
        {
        }

        public override void Show(PopupData data)
        {
            base.Show(data);
            float posY = 0f;

            bool set = false;
            foreach (CreditEntryData entry in CreditsEntries.Table)
            {
                // Entries are 80 narrower than the window, matching the 40 inset that _entryMargin
                // applies on the left.
                CreditsEntry ine = new CreditsEntry(_window.AnchorBounds.Width - 80);

                this._scrollPaneContent.AddChild(ine);
                if (set)
                {
                    ine.SetContent(entry.Text);
                }
                else
                {
                    // Only the first table entry has the application version appended to its text.
                    ine.SetContent(entry.Text + GameApplication.Instance.Version);

                    set = true;
                }
                ine.Y = posY;
                ine.X = _entryMargin;
                // Entries stack top to bottom, each placed directly below the previous one's
                // anchor height.
                posY += ine.AnchorBounds.Height;
            }

            StartAnim();
        }

        private void StartAnim()
        {
            float contentHeight = _scrollPaneContent.Height;
            // For example, 2000 px of content gives 2000 / 40 * 1200 = 60000 ms of scrolling.
            float animTime = (contentHeight / _pixelPerTime) * _time;

            // Tweens the pane's value property to 1 after a 500 ms delay, easing out so the scroll
            // slows toward the end.
            _scrollingAnim = Tween.To(_scrollPane, animTime,
                new TweenProperties(new { value = 1f }, _scrollDelay, Easing.Sine.EaseOut));
        }

        protected override void ElementsSetup()
        {
            base.ElementsSetup();
            Rectangle bounds = this.LocalViewport;
            _blocker = new RectangleSprite(bounds, Color32.Black, Color32.Black);
            _blocker.Alpha = 0.5f;
            this.AddChild(_blocker);

            // The screen area excludes the HUD top bar and is anchored to the bottom, so the
            // window is centred in the space beneath the bar.
            ContainerControl screen = new ContainerControl()
            {
                AnchorBounds = new Rectangle(0f, 0f, bounds.Width, bounds.Height - HUD.topBarHeight),
                AnchorReference = AnchorReference.Parent,
                HAnchor = HorizontalAnchor.CENTER,
                VAnchor = VerticalAnchor.BOTTOM,
                Padding = new Borders(HUD.topBarHeight, 0f, 0f, 0f)
            };
            this.AddChild(screen);

            _window = new TopBarWindow(LocStringExtensions.LocString("menu.CREDITS", false), TopBarWindow.Style.LargeMenu, 0f);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.CENTER;
            _window.VAnchor = VerticalAnchor.MIDDLE;
            screen.AddChild(_window);

            // This has to run after _window exists, because the scroll pane's size comes from
            // _window.content.
            CreateScrollPane();
        }

        protected override void AddBaseEventListeners()
        {
            base.AddBaseEventListeners();
            _window.closeButton.onClick += CloseWindow;

            // Touching or dragging the pane pauses the automatic scroll so the user can scroll by
            // hand; lifting the finger resumes it.
            _scrollPane.TouchBegin += OnTouchBegin;
            _scrollPane.TouchEnd += OnTouchEnd;

            _scrollPane.TouchMove += OnTouchMove;

            // The blocker covers the whole viewport behind the window, so a tap outside the window
            // closes the popup.
            _blocker.TouchTap += OnBlocker;
        }

        protected override void RemoveBaseEventListeners()
        {
            base.RemoveBaseEventListeners();
            _window.closeButton.onClick -= CloseWindow;

            _scrollPane.TouchBegin -= OnTouchBegin;
            _scrollPane.TouchEnd -= OnTouchEnd;

            _scrollPane.TouchMove -= OnTouchMove;

            _blocker.TouchTap -= OnBlocker;
        }

        private void OnBlocker(object sender, TouchEventArgs touchEvent)
        {
            this.Hide();
        }

        private void OnTouchBegin(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Type == TouchEventArgs.TouchType.BEGIN)
            {
                _scrollingAnim?.Pause();
            }
        }

        private void OnTouchMove(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Type == TouchEventArgs.TouchType.MOVE)
            {
                _scrollingAnim?.Pause();
            }
        }

        private void OnTouchEnd(object sender, TouchEventArgs touchEvent)
        {
            if (touchEvent.Type == TouchEventArgs.TouchType.END)
            {
                // Play receives the negative _pauseDelay when the automatic scroll resumes after a
                // touch ends.
                _scrollingAnim?.Play(_pauseDelay);
            }
        }

        private void CloseWindow()
        {
            this.Hide();
        }

        private void CreateScrollPane()
        {
            _scrollPane = new ScrollPane();
            _window.content.AddChild(_scrollPane);

            _scrollPaneBounds = new Sprite();
            _scrollPaneBounds.Graphics.BeginFill(0);
            // The visible area is the window content size minus _vMargin; the mask below uses the
            // same rectangle.
            _scrollPaneBounds.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _vMargin);
            _scrollPaneBounds.Graphics.EndFill();
            // The bounds sprite stays invisible and only defines the scrollable viewport area.
            _scrollPaneBounds.Alpha = 0f;
            _scrollPaneBounds.Name = "bounds";
            _scrollPane.AddChild(_scrollPaneBounds);
            _scrollPane.Bounds = _scrollPaneBounds;

            _scrollPaneContent = new ContainerControl();
            _scrollPaneContent.Name = "content";
            _scrollPane.AddChild(_scrollPaneContent);
            _scrollPane.Content = _scrollPaneContent;
            // Credits scroll only vertically.
            _scrollPane.ScrollHorizontally = false;

            Sprite scrollPaneMask = new Sprite();

            scrollPaneMask.Graphics.BeginFill(0);
            scrollPaneMask.Graphics.DrawRect(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height - _vMargin);
            scrollPaneMask.Graphics.EndFill();
            scrollPaneMask.Name = "scrollPaneMask";
            _scrollPane.AddChild(scrollPaneMask);

            // The mask clips entries to the same rectangle as the bounds, so content outside the
            // viewport is hidden.
            _scrollPane.Mask = scrollPaneMask;
        }
    }
}
