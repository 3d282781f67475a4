/*
 * Builds the calendar menu, which lists upcoming time-limited events in a horizontally scrolling
 * list inside a centered top-bar window, or shows a localized come-back-soon message when there
 * are none. Init creates the visuals once. OnPush subscribes to the event manager's start and
 * finish notifications and fills the list, and OnRemoved unsubscribes them again. RefreshCalendar
 * sets the list's item count, and ItemData binds each row view to an upcoming event by index.
 * Expanding a row tweens AnimatedWidth, which writes the width into the selected item and asks the
 * list to re-lay that item out.
 */
using EngineOnline.Engine;
using Game;
using Game.Components.Gameplay.Buildings.Events;
using Game.Data.MiniGameEvents;
using Game.Data.SemEvents;
using Game.Components.Gameplay.MiniGames.Events;
using Game.Utils;
using Ixtarex.Engine;
using Ixtarex.Engine.UI.Animation;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Events;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Layout;
using Ixtarex.Engine.UI.Sprites;
using System;
using System.Collections.Generic;
using System.Linq;
using UserInterface.Controls;
using UserInterface.Menus.HUD;
using UserInterface.Menus.Leaderboards;
using UserInterface.Widgets.FlatGrey;
using Easing = Ixtarex.Engine.UI.Animation.Easing;

namespace UserInterface.Menus.SpecialEvents
{
    internal class CalendarMenu : MenuBase
    {
        /// <summary>
        /// Last width pushed through AnimatedWidth; it only changes while an item is selected.
        /// </summary>
        float _animatedWidth;

        TopBarWindow _window;
        TextBase _comeBackSoonField;
        ScrollingList _eventList;

        CalendarItem _selectedItem;
        Tween _selectedItemTweenExpand;
        Tween _delayedShowInfo;

        /// <summary>
        /// Gap between list items, also reused as the list's left and top margin.
        /// </summary>
        const float _itemsSpacing = 20;
        const float _margins = _itemsSpacing;

        public float AnimatedWidth
        {
            get
            {
                return _animatedWidth;
            }
            // Values are dropped when nothing is selected, so UnSelect must reset the width before
            // it clears _selectedItem. Each accepted value resizes the item in the list so its
            // neighbours shift while the tween runs.
            set
            {
                if (_selectedItem != null)
                {
                    _animatedWidth = value;
                    _selectedItem.AnimatedWidth = value;
                    _eventList.UpdateItemSize(_selectedItem);
                }
            }
        }

        /// <summary>
        /// Read from the loader on every access rather than cached; OnPush and OnRemoved test it
        /// for null before use.
        /// </summary>
        EventManagerComponent _eventManager
        {
            get => EventManagerComponent.SafeLoader.Client;
        }

        public CalendarMenu() : base()
        {
            IsKeepingBelowVisible = true;
            // Paired with the subscriptions made in OnPush, so the event-manager handlers are
            // released when the menu leaves the stage.
            RemovedFromStage += OnRemoved;
        }

        protected override void Init()
        {
            base.Init();
            Rectangle localView = LocalViewport;

            // Full-viewport layer behind the window; a touch ending on it closes the menu, so
            // tapping outside the window dismisses it.
            Sprite rootClickCatcher = new Sprite();
            AddChild(rootClickCatcher);

            UserInterface.Utilities.Draw.DrawRectangle((Rectangle)localView, 0, rootClickCatcher);
            rootClickCatcher.Alpha = 0.00001f;

            ContainerControl window = new ContainerControl();
            // Sits below the HUD top bar: it is as wide as the viewport, its height is reduced by
            // topBarHeight, and it is moved down by the same amount.
            window.AnchorBounds = new Rectangle(0, 0, localView.Width, localView.Height - HUD.HUD.topBarHeight);
            window.X = localView.X;
            window.Y = localView.Y + HUD.HUD.topBarHeight;
            window.MouseEnabled = false;
            AddChild(window);

            Vector2 size = UserInterface.Utilities.MenuUtils.GetMenuSize(localView, 0, 0);
            _window = new TopBarWindow(
                size.X,
                size.Y,
                "menu.CALENDAR".LocString(),
                TopBarWindow.Style.LargeMenu);
            _window.AnchorReference = AnchorReference.Parent;
            _window.HAnchor = HorizontalAnchor.Center;
            _window.VAnchor = VerticalAnchor.Center;
            window.AddChild(_window);

            BitmapBase bg = new BitmapBase();
            bg.Img = UserInterface.Assets.tle.bg_calendar;
            // Height is fixed to the window height first, then ScaleX copies the resulting
            // vertical scale so the background keeps its aspect ratio.
            bg.Height = size.Y;
            bg.ScaleX = bg.ScaleY;
            bg.Y = -60;
            _window.content.AddChild(bg);

            RectangleSprite bgMask = new RectangleSprite(new Rectangle(
                0,
                0,
                _window.content.AnchorBounds.Width,
                _window.content.AnchorBounds.Height));
            _window.content.AddChild(bgMask);
            // Clips the scaled, offset background to the content area's bounds.
            bg.Mask = bgMask;

            _comeBackSoonField = new TextBase();
            _comeBackSoonField.FontName = "Raleway_SemiBoldItalic";
            _comeBackSoonField.AntiSpillType = AntiSpillType.None;
            _comeBackSoonField.TextColor = 0xBFEFFB;
            _comeBackSoonField.Align = TextFormatAlign.Center;
            _comeBackSoonField.VAlign = TextFormatVAlign.Middle;
            _comeBackSoonField.FontSize = 95;
            _comeBackSoonField.Width = _window.content.AnchorBounds.Width;
            _comeBackSoonField.Y = _window.content.AnchorBounds.Height * 0.5f - _comeBackSoonField.TextHeight * 0.5f;
            _window.content.AddChild(_comeBackSoonField);
            _comeBackSoonField.Text = "event.MORE_EVENTS".LocString();
            // Stays hidden until OnPush or RefreshCalendar finds no upcoming events to show.
            _comeBackSoonField.Visible = false;

            Color32 glowColor;
            Color32.TryParseHex("6a81b3", out glowColor);
            GlowFilter glowFilter = new GlowFilter(glowColor, 6, 6, 2, false);
            glowFilter.Strength = 5;
            glowFilter.BlurX = 7;
            glowFilter.BlurY = 7;
            _comeBackSoonField.Filters = new Filter[] { glowFilter };

            HorizontalLayout layout = new HorizontalLayout();
            layout.HSpacing = _itemsSpacing;
            layout.HAnchor = HorizontalAnchor.Left;
            layout.VAnchor = VerticalAnchor.Top;

            Rectangle innerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);
            Rectangle outerBounds = new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height);

            RectangleSprite mask = new RectangleSprite(new Rectangle(0, 0, _window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height));
            mask.MouseEnabled = mask.MouseChildren = false;
            mask.X = 0;

            // Rows are EventCalendarItem views, and their content is supplied through the ItemData
            // handler.
            _eventList = new ScrollingList(typeof(EventCalendarItem));
            _eventList.Layout = layout;
            _eventList.InnerBounds = innerBounds;
            _eventList.OuterBounds = outerBounds;
            _eventList.Mask = mask;

            _eventList.X = _margins;
            // With _margins at 20, the list starts at x 20 and y 30 inside the content area.
            _eventList.Y = _margins + 10;
            _eventList.ItemData += ItemData;
            _eventList.AddChild(mask);
            _window.content.AddChild(_eventList);

            _window.closeButton.onClick += CloseWindow;

            // Local function that adapts the touch handler's signature to the parameterless
            // CloseWindow.
            rootClickCatcher.TouchEnd += OnTouchEnd;
            void OnTouchEnd(object sender, TouchEventArgs touchEvent)
            {
                CloseWindow();
            }
        }

        /// <summary>
        /// Toggles expansion of a tapped row. Taps whose target is a NineSliceSprite, and taps on
        /// coming-soon items, are ignored. Tapping the selected row collapses it, and tapping
        /// another row collapses the old one first.
        /// </summary>
        private void OnTapItem(object sender, TouchEventArgs touchEvent)
        {
            DisplayObject target = touchEvent.Target as DisplayObject;
            if (target is NineSliceSprite)
            {
                return;
            }

            EventCalendarItem displayableItem = touchEvent.CurrentTarget as EventCalendarItem;
            CalendarItem calendarItem = displayableItem.Item;
            if (calendarItem.IsComingSoon)
            {
                return;
            }

            if (_selectedItem != null && _selectedItem == calendarItem)
            {
                UnSelect();
                return;
            }

            if (_selectedItem != null)
            {
                UnSelect();
            }

            _selectedItem = calendarItem;
            _selectedItem.Expanded = true;

            // Stopping both tweens keeps an unfinished expansion or info reveal from the previous
            // selection from acting on the new one.
            _selectedItemTweenExpand?.Stop();
            _delayedShowInfo?.Stop();

            // Tweens this menu's AnimatedWidth to CalendarItem.OpenedWidth over 420 with a quartic
            // ease-out; each step goes through the setter to the selected item.
            _selectedItemTweenExpand = Tween.To(this,
                420f,
                new TweenProperties(
                    new { AnimatedWidth = CalendarItem.OpenedWidth },
                    0f,
                    Easing.Quartic.EaseOut),
                null);

            // The info appears after 220, while the 420 expansion is still running.
            _delayedShowInfo = Tween.DelayedCall(220, ShowInfo);
        }

        /// <summary>
        /// Checks the selection again because it may have been cleared during the delay.
        /// </summary>
        void ShowInfo(object sender)
        {
            if (_selectedItem != null)
            {
                _selectedItem.ShowInfo();
            }
        }

        /// <summary>
        /// Requires _selectedItem to be non-null. The tweens are stopped first so they cannot
        /// re-expand the item after the collapse. The width is reset before the selection is
        /// cleared because the AnimatedWidth setter ignores values when nothing is selected.
        /// </summary>
        void UnSelect()
        {
            _selectedItemTweenExpand?.Stop();
            _delayedShowInfo?.Stop();
            _selectedItem.Expanded = false;
            AnimatedWidth = CalendarItem.ClosedWidth;
            _eventList.UpdateItemSize(_selectedItem);
            _eventList.UpdateLocalBounds();
            _selectedItem = null;
        }

        void OnAnimComplete(object sender)
        {
            _selectedItem = null;
        }

        void ItemData(object sender, ListViewItemEventArgs e)
        {
            EventCalendarItem item = e.DisplayItem as EventCalendarItem;
            // Removing the handler before adding it keeps a single OnTapPlay subscription when the
            // same view is bound again.
            item.TouchTap -= OnTapPlay;
            item.TouchTap += OnTapPlay;

            // Indices past the last upcoming event get null content. For example, with 3 events
            // the list has 4 rows, and index 3 is the blank spacer row added by RefreshCalendar.
            if (e.ItemIndex < _eventManager.UpcomingEvents.Count())
            {
                item.SetContent(_eventManager.UpcomingEvents.ElementAt(e.ItemIndex));
            }
            else
            {
                item.SetContent(null);
            }
        }

        void OnTapPlay(object sender, TouchEventArgs touchEvent)
        {
            // This only acts while the active event is InProgress, and only mini-game events open a
            // menu; other types do nothing.
            if (_eventManager.ActiveEvent.State == EventComponent.EEventState.InProgress)
            {
                switch (_eventManager.ActiveEvent.Type)
                {
                    case EEventType.MiniGame:
                        {
                            // Replaces the calendar on the stack with the event menu and passes
                            // the active event as its parameter.
                            MenuStack menuStack = MenuStack;
                            menuStack.Pop();
                            menuStack.Push(typeof(UserInterface.Menus.EventMenu.EventMenu), _eventManager.ActiveEvent);
                        }
                        break;
                }
            }
        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);

            // Without the event manager or its TLE component, only the come-back-soon message is
            // shown and no handlers are attached.
            if (_eventManager != null && _eventManager.TLE != null)
            {
                _eventManager.TLE.OnEventsStarted += OnEventsStarted;
                _eventManager.TLE.OnEventsFinished += OnEventsFinished;

                RefreshCalendar();
            }
            else
            {
                EventManagerComponent.SafeLoader.OnClientLoad((eventMan) =>
                {
                }, null);

                _eventList.Visible = false;
                _comeBackSoonField.Visible = true;
            }
        }

        void OnRemoved(object sender, EventArgs e)
        {
            if (_eventManager != null && _eventManager.TLE != null)
            {
                _eventManager.TLE.OnEventsStarted -= OnEventsStarted;
                _eventManager.TLE.OnEventsFinished -= OnEventsFinished;
            }
        }

        /// <summary>
        /// Events starting and events finishing both rebuild the list, so the row count stays
        /// current.
        /// </summary>
        private void OnEventsFinished(object sender, IEnumerable<TimeLimitedEvent> e)
        {
            RefreshCalendar();
        }

        private void OnEventsStarted(object sender, IEnumerable<TimeLimitedEvent> e)
        {
            RefreshCalendar();
        }

        /// <summary>
        /// The item count is one more than the number of upcoming events, which leaves room for a
        /// trailing spacer row that ItemData fills with null content.
        /// </summary>
        private void RefreshCalendar()
        {
            if (_eventManager.UpcomingEvents.Count() == 0)
            {
                _eventList.Visible = false;
                _comeBackSoonField.Visible = true;
            }
            else
            {
                _eventList.Visible = true;
                _comeBackSoonField.Visible = false;
                _eventList.ItemCount = _eventManager.UpcomingEvents.Count() + 1; // blank item for having some spacing
            }
        }

        /// <summary>
        /// Opens the competition menu for the active event without forcing a refresh; it does
        /// nothing when there is no active event or Root is null.
        /// </summary>
        void ShowCompetition()
        {
            if (_eventManager.ActiveEvent != null)
            {
                CompetitionMenuParams param = new CompetitionMenuParams();
                param.currentEvent = _eventManager.ActiveEvent;
                param.forceRefresh = false;

                Root?.MenuStack.Push(typeof(CompetitionMenu), param);
            }
        }

        /// <summary>
        /// Shared by the close button and the background click catcher.
        /// </summary>
        void CloseWindow()
        {
            MenuStack.Pop();
        }
    }
}
