/*
 * Shows the crew competition task board in a centred window: a countdown line, a scrolling list of
 * open and running tasks, a log of past tasks, a panel for the selected or own running task, a
 * leaderboard button and an end-of-task overlay. Init builds and places the widgets once. OnPush
 * loads the board from DirtTrackBridge into _taskData, sizes both lists from it and checks whether
 * the player's own task has ended. It then starts a timer whose ticks refresh the countdowns until
 * OnPop stops it. The lists fill rows on demand through ItemData handlers that read _taskData, and
 * a TaskBoardChanged event from the bridge reloads it.
 */
namespace UserInterface.Menus.CrewCompetition
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using UserInterface.Utilities;
    using Game.Components;
    using Game.Components.Social;
    using Game.Utils;
    using Ixtarex.Engine.UI.Controls;
    using Ixtarex.Engine.UI.Controls.List;
    using Ixtarex.Engine.UI.Flash.Display;
    using Ixtarex.Engine.UI.Flash.Filters;
    using Ixtarex.Engine.UI.Flash.Geom;
    using Ixtarex.Engine.UI.Flash.Text;
    using Ixtarex.Engine.UI.Layout;
    using UserInterface.Menus.Leaderboards;
    using UserInterface.Widgets;
    using UserInterface.Bridges;
    using UserInterface.Widgets.FlatGrey;
    using Common = Assets.common;
    using TextBase = Controls.TextBase;
    using Time = Ixtarex.Engine.Time;

    public partial class CrewCompetitionMenu : Controls.MenuBase
    {
        /// <summary>
        /// Outer window built in Init; the lists, labels, buttons and overlay are added to its
        /// content area.
        /// </summary>
        private TopBarWindow _window;
        private TextBase tf_dirtTrackStatus;
        private TextBase tf_availableTasks;
        private TextBase tf_task_label;
        /// <summary>
        /// Latest board from the bridge, replaced by RefreshData; the row handlers index into it,
        /// so it must be loaded before either list asks for rows.
        /// </summary>
        private global::UserInterface.Bridges.Market.TaskBoardVO _taskData;
        private global::UserInterface.Widgets.FancyButton _leaderboardButton;
        private ScrollableListView mc_list_task;
        private ScrollableListView mc_list_task_log;
        private TaskEndScreen mc_end_screen;
        private CurrentTaskBox mc_currentTaskBox;

        /// <summary>
        /// Drives the countdown refresh and runs only between OnPush and OnPop.
        /// </summary>
        private Ixtarex.Engine.UI.Flash.Display.Timer _RefreshTimer;

        /// <summary>
        /// Not cached: each access asks Root for the bridge again, and the result is null while
        /// Root is null.
        /// </summary>
        private DirtTrackBridge DirtTrackBridge => Root?.GetBridge<DirtTrackBridge>();


        public CrewCompetitionMenu()
        {
        }

        protected override void Init()
        {
            base.Init();

            Rectangle bounds = LocalViewport;

            // The window takes 90% of the local viewport in each direction and is centred, so a
            // 2000 by 1000 viewport gives an 1800 by 900 window.
            _window = new TopBarWindow(bounds.Width * 0.90f,
                 bounds.Height * 0.90f,
                 LocStringExtensions.LocString("menu.DIRTTRACK_MENU_TITLE", false),
                 TopBarWindow.Style.LargeMenu
            )
            {
                Name = "content_window",
                HAnchor = HorizontalAnchor.Center,
                VAnchor = VerticalAnchor.Middle,
                VPadding = 50
            };

            AddChild(_window);

            tf_dirtTrackStatus = new TextBase
            {
                Name = "tf_dirtTrackStatus",
                FontName = "rajdhani_semibold",
                FontSize = 45,
                TextColor = 9869556,
                Width = 500,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                Text = "I HAS TEXT",
            };

            _window.content.AddChild(tf_dirtTrackStatus);

            // Centres the label horizontally in the content bounds and places it 20 above the
            // bottom; AlignAssets later moves it to the top.
            tf_dirtTrackStatus.X = _window.content.AnchorBounds.X +
                _window.content.AnchorBounds.Width * 0.5f -
                tf_dirtTrackStatus.Width * 0.5f;
            tf_dirtTrackStatus.Y = _window.content.AnchorBounds.Y +
                _window.content.AnchorBounds.Height - tf_dirtTrackStatus.TextHeight - 20;

            tf_availableTasks = new TextBase
            {
                Name = "availableTasks",
                FontName = "rajdhani_semibold",
                FontSize = 50,
                TextColor = 0xc0c0c0,
                Width = _window.content.AnchorBounds.Width,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Bottom,
                Text = "AVAILABLE TASKS 3/8",
            };

            tf_task_label = new TextBase
            {
                Name = "tf_task_label",
                FontName = "rajdhani_semibold",
                FontSize = 100,
                TextColor = 0xc0c0c0,
                Width = _window.content.AnchorBounds.Width,
                Align = TextFormatAlign.Left,
                VAlign = TextFormatVAlign.Bottom,
                Text = LocStringExtensions.LocString("menu.TASK", false)
            };

            _window.content.AddChild(tf_task_label);
            // Stays hidden; nothing in this class makes it visible.
            tf_task_label.Visible = false;


            // Rows are TaskButton instances in a 600 by 600 area; the log list below uses
            // TaskLogEntry rows in a 600 by 300 area.
            ListSettings settings = new ListSettings(
                new TopAlignedList(),
                 typeof(TaskButton),
                new Rectangle(0, 0, 600, 600),
                new Rectangle(0, 0, 600, 600),
                1,
                3,
                0,
                0,
                false,
                0.1f,
                0.1f,
                0.75f,
                20f
            );

            mc_list_task = new ScrollableListView(settings)
            {
                Name = "mc_list_task"
            };
            mc_list_task.AddMask();
            _window.content.AddChild(mc_list_task);


            // The panel is given the content height and the menu's Root.
            mc_currentTaskBox = new CurrentTaskBox(_window.content.AnchorBounds.Height, Root);

            _window.content.AddChild(mc_currentTaskBox);


            ListSettings logSettings = new ListSettings(
                new TopAlignedList(),
                 typeof(TaskLogEntry),
                new Rectangle(0, 0, 600, 300),
                new Rectangle(0, 0, 600, 300),
                1,
                1,
                0,
                0,
                false,
                0.1f,
                0.1f,
                0.75f,
                20f
            );

            mc_list_task_log = new ScrollableListView(logSettings)
            {
                Name = "mc_list_task_log"
            };
            mc_list_task_log.AddMask();

            _window.content.AddChild(mc_list_task_log);

            _leaderboardButton = CreateButton(LocStringExtensions.LocString("menu.LEADERBOARD_BUTTON", false));

            _window.content.AddChild(_leaderboardButton);


            // Covers the whole content area and stays hidden until ShowTaskResult plays it.
            mc_end_screen = new TaskEndScreen(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height)
            {
                Visible = false
            };
            _window.content.AddChild(mc_end_screen);

            // Only created here; OnPush starts it, OnPop stops it and RegisterBaseListeners hooks
            // its Tick.
            _RefreshTimer = new Ixtarex.Engine.UI.Flash.Display.Timer(500);

            // Sets the countdown text before the first timer tick.
            UpdateDirtTrackStatus();

            AlignAssets();
        }

        /// <summary>
        /// Sets the final layout and overrides Init's positions: labels at the top, the log list at
        /// Y 600, the current-task panel flush right and the leaderboard button centred near the
        /// bottom. With content X 0 and width 1600, the 500-wide status label gets X 0 + 800 - 250
        /// = 550.
        /// </summary>
        private void AlignAssets()
        {
            tf_task_label.X = 0;
            tf_task_label.Y = 0;

            tf_availableTasks.X = 0;
            tf_availableTasks.Y = 10;

            tf_dirtTrackStatus.X = _window.content.AnchorBounds.X +
                    _window.content.AnchorBounds.Width * 0.5f -
                    tf_dirtTrackStatus.Width * 0.5f;
            tf_dirtTrackStatus.Y = 0;

            mc_list_task_log.Y = 600;

            // Right-aligns the panel so its right edge meets the content's right edge.
            mc_currentTaskBox.X = _window.content.AnchorBounds.X +
                    _window.content.AnchorBounds.Width - mc_currentTaskBox.Width;

            _leaderboardButton.X = _window.content.AnchorBounds.X +
                    _window.content.AnchorBounds.Width * 0.5f -
                    _leaderboardButton.Width * 0.5f;
            // Places the button's bottom edge 20 above the bottom of the content bounds.
            _leaderboardButton.Y = _window.content.AnchorBounds.Y +
                    _window.content.AnchorBounds.Height - _leaderboardButton.Height- 20;


        }

        protected override void OnPush(object sender, MenuEventArgs e)
        {
            base.OnPush(sender, e);
            // Cleared first so that a task chosen on the previous visit does not appear before the
            // board is reloaded.
            mc_currentTaskBox.Data = null;

            RefreshData();

            // Must come after RefreshData, because it reads the freshly loaded _taskData.
            IsCurrentTaskDone();

            _RefreshTimer.Start();
        }

        protected override void OnPop(object sender, EventArgs e)
        {
            base.OnPop(sender, e);
            // Stops the ticks while the menu is off the stack; nothing else is torn down here.
            _RefreshTimer.Stop();

        }
        protected override void RegisterBaseListeners()
        {
            base.RegisterBaseListeners();

            _RefreshTimer.Tick += RefreshTimers;
            _window.closeButton.TouchTap += OnCloseButtonTap;

            mc_list_task.ItemData += OnTaskItemSet;
            mc_list_task.ItemTap += OnTaskTap;
            mc_list_task_log.ItemData += OnSetLogItem;

            _leaderboardButton.TouchTap += OnTapLeaderboard;

            // Every handler added here is removed one for one in UnregisterBaseListeners, so the
            // two methods must be kept in step.
            DirtTrackBridge.TaskBoardChanged += OnTaskBoardChangedEvent;
        }

        protected override void UnregisterBaseListeners()
        {
            base.UnregisterBaseListeners();

            _RefreshTimer.Tick -= RefreshTimers;
            _window.closeButton.TouchTap -= OnCloseButtonTap;
            mc_list_task.ItemData -= OnTaskItemSet;
            mc_list_task.ItemTap -= OnTaskTap;
            mc_list_task_log.ItemData -= OnSetLogItem;
            _leaderboardButton.TouchTap -= OnTapLeaderboard;
            DirtTrackBridge.TaskBoardChanged -= OnTaskBoardChangedEvent;
        }

        private void RefreshData()
        {
            _taskData = DirtTrackBridge.GetTaskBoard();

            // Open slots come first in the rows and running tasks after them, matching
            // OnTaskItemSet; 3 slots and 2 running tasks give 5 rows.
            mc_list_task.ItemCount = _taskData.ActiveTasks.Count() + _taskData.Tasks.Count();

            mc_list_task_log.ItemCount = _taskData.TaskLog.Count();
        }

        private void IsCurrentTaskDone()
        {
            if (_taskData.MyActiveTask != null)
            {
                mc_currentTaskBox.Data = _taskData.MyActiveTask;

                // A task that expired without being completed counts as failed, because the
                // success flag is IsCompleted alone.
                if (_taskData.MyActiveTask.IsCompleted || _taskData.MyActiveTask.IsExpired)
                {
                    ShowTaskResult(_taskData.MyActiveTask.IsCompleted);

                    // The bridge is told to finish the task after the result screen has started.
                    DirtTrackBridge.FinishMyActiveTask(_taskData.MyActiveTask.TaskId);
                }
            }
        }

        private void ShowTaskResult(bool success)
        {
            mc_end_screen.IsSuccess = success;
            mc_end_screen.Visible = true;
            // Hides the overlay again when its animation reports completion.
            mc_end_screen.AnimationDone += OnAnimationDone;
            mc_end_screen.StartAmim();
        }

        private void OnAnimationDone()
        {
            mc_end_screen.Visible = false;
        }

        /// <summary>
        /// Runs on every timer tick and updates the countdowns on the task rows, the status line
        /// and the current-task panel.
        /// </summary>
        void RefreshTimers(object sender, EventArgs e)
        {
            UpdateItemTimers();
            UpdateDirtTrackStatus();
            mc_currentTaskBox.UpdateTimer();
        }

        void UpdateItemTimers()
        {
            // Only rows currently held as display items are updated, and any item that is not a
            // TaskButton is skipped.
            DisplayObject[] items = mc_list_task.GetAllDisplayItems();

            for (int i = 0; i < items.Count(); i++)
            {
                if (items[i] is TaskButton b)
                {
                    b.UpdateTimer();
                }
            }
        }

        private void OnSetLogItem(object sender, ListViewItemEventArgs e)
        {
            TaskLogEntry item = e.DisplayItem as TaskLogEntry;

            // Rows follow the log's enumeration order, with one ElementAt walk per row.
            item.Data = _taskData.TaskLog.ElementAt(e.ItemIndex);
        }

        /// <summary>
        /// Drops the selected task and recounts both lists. IsCurrentTaskDone is not run again
        /// here, so the panel stays empty until a row is tapped or the menu is pushed again.
        /// </summary>
        public void OnTaskBoardChangedEvent(object sender, TaskBoardChangedEventArgs args)
        {
            mc_currentTaskBox.Data = null;
            RefreshData();
        }

        void OnTaskTap(object sender, ListViewItemEventArgs e)
        {
            TaskButton item = e.DisplayItem as TaskButton;

            // Copies what OnTaskItemSet stored on the row, so the panel shows the same task with
            // the same FedID and slot.
            mc_currentTaskBox.FedID = item.FedID;
            mc_currentTaskBox.SlotIndex = item.SlotIndex;
            mc_currentTaskBox.Data = item.Data;
        }

        private void OnCloseButtonTap(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            MenuStack.Pop();
        }

        private void OnTaskItemSet(object sender, ListViewItemEventArgs e)
        {
            TaskButton item = e.DisplayItem as TaskButton;

            global::UserInterface.Bridges.Market.TaskVO task;

            // Rows below the slot count are open slots looked up by their index, and the rest map
            // into ActiveTasks. With 3 slots, row 4 gives 4 - 3 = 1, the second running task.
            if (e.ItemIndex < _taskData.Tasks.Count())
            {
                // An empty FedID with a real slot index marks an open slot. TryGetValue leaves
                // task null when the slot has no entry, so that row gets null data.
                item.FedID = string.Empty;
                item.SlotIndex = e.ItemIndex;

                _taskData.Tasks.TryGetValue(e.ItemIndex, out task);
            }
            else
            {
                int index = e.ItemIndex - _taskData.Tasks.Count();

                // A running task carries its key as FedID and a SlotIndex of -1 in place of a
                // slot.
                item.FedID = _taskData.ActiveTasks.ElementAt(index).Key;
                item.SlotIndex = -1;

                task = _taskData.ActiveTasks.ElementAt(index).Value;
            }

            item.Data = task;
        }

        public void OnTapLeaderboard(object sender, Ixtarex.Engine.UI.Flash.Display.TouchEventArgs touchEvent)
        {
            // The leaderboard menu opens on the id that the bridge reports.
            LeaderboardMenuParams menuParams = new LeaderboardMenuParams()
            {
                leaderboardId = DirtTrackBridge.GetLeaderboardId(),
            };

            Root?.MenuStack.Push(typeof(LeaderboardMenu),  menuParams );

            _leaderboardButton.Visible = true;
        }

        private void UpdateDirtTrackStatus()
        {
            // Unit labels handed to FormatTime for both countdowns.
            string[] format = { "D", "H", "M", "S" };



            // Once the event is over the line counts down to the next start; while the event runs
            // it counts down to its end.
            if (DirtTrackBridge.IsEventOver())
            {
                // The milliseconds pass through float, which holds whole milliseconds exactly only
                // up to 2^24 (about 4.7 hours); two days rounds to steps of 16 ms.
                Time t = Time.FromMilliseconds((float)(DirtTrackBridge.GetTimeUntilEventStarts().TotalMilliseconds));
                tf_dirtTrackStatus.Text = "New Dirt Track starts in " + TextUtilities.FormatTime(t, format, true);
            }
            else
            {
                Time t = Time.FromMilliseconds((float)(DirtTrackBridge.GetTimeUntilEventEnd().TotalMilliseconds));
                tf_dirtTrackStatus.Text = "Dirt Track ends in " + TextUtilities.FormatTime(t, format, true);
            }
        }

        private FancyButton CreateButton(string text)
        {
            // The enabled and disabled states use the same 460-wide bitmap, and only the disabled
            // copy is tinted with 0x0.
            Controls.BitmapBase EnabledState = new Controls.BitmapBase(Common.bluebutton, false)
            {
                Width = 460,
            };

            Controls.BitmapBase DisabledState = new Controls.BitmapBase(Common.bluebutton, false)
            {
                Width = 460,
            };

            Colorize.Tint(DisabledState, 0x0);

            // The disabled bitmap is passed for both of the last two states.
            FancyButton button = new FancyButton(EnabledState.Width, EnabledState.Height, EnabledState, DisabledState, DisabledState);

            // The caption fills the button's bounds and is centred both ways.
            TextBase tf_text = new TextBase
            {
                FontName = "rajdhani_semibold",
                TextColor = 0x3A3A3A,
                Align = TextFormatAlign.Center,
                VAlign = TextFormatVAlign.Middle,
                FontSize = 40,
                Width = button.AnchorBounds.Width,
                Height = button.AnchorBounds.Height,
                Text = text
            };
            button.AddChild(tf_text);


            return button;
        }
    }

}
