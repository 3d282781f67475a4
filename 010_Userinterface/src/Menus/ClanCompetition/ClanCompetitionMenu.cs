/*
 * Shows a clan competition board in a window: a status countdown, a task-count progress line,
 * lists of participants, tasks and a task log, a box for the current task, an end-of-task
 * animation and a leaderboard button. Init builds every widget once. Each OnPush pulls a fresh
 * board from the bridge, settles the player's own task and starts a refresh timer that OnPop
 * stops. The three lists fetch their rows through ItemData handlers that index into the shared
 * _boardVO, so each list's ItemCount must match the board's collections. The IFastAccess members
 * at the end map field names to integer tokens for reading and writing those fields.
 */
using System;
using System.Collections.Generic;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Geom;
using Ixtarex.Engine.UI.Controls;
using Ixtarex.Engine.UI.Layout;
using Game.Utils;
using UserInterface.Controls;
using UserInterface.Widgets;
using UserInterface.Widgets.FlatGrey;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Menus.Leaderboards;
using Game.Components.Social;
using UserInterface.Utilities;
using UserInterface.Assets;
using Ixtarex.Engine.UI.Flash.Text;
using Ixtarex.Engine.UI.Controls.List;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Aspects;

namespace UserInterface.Menus.ClanCompetition
{
	public class ClanCompetitionMenu : MenuBase, IFastAccess
	{
		/// <summary>
		/// Resolved from Root on each access; with no Root it yields null.
		/// </summary>
		UserInterface.Bridges.ClanCompetitionBridge Bridge => Root?.GetBridge<UserInterface.Bridges.ClanCompetitionBridge>();

		/// <summary>
		/// Last board fetched in _RefreshData. The list handlers, _UpdateProgress and _CheckMyTask
		/// all read from it, so it is replaced whole on each refresh.
		/// </summary>
		private BoardVO _boardVO;
		/// <summary>
		/// Its ticks call OnRefreshTimers. It is started in OnPush and stopped in OnPop, so the
		/// countdowns only advance while the menu is pushed.
		/// </summary>
		private Ixtarex.Engine.UI.Flash.Display.Timer _refreshTimer;

		private TopBarWindow _window;
		private TextBase tf_status;
		private TextBase tf_progressCounter;
		private FancyButton btn_leaderboard;
		private ScrollableListView lst_participants;
		private ScrollableListView lst_task;
		private ScrollableListView lst_task_log;
		private TaskEndScreen mc_end_screen;
		private CurrentTaskBox mc_currentTaskBox;

		public ClanCompetitionMenu() 
			: base()
		{
		}

		/// <summary>
		/// Builds a button from two bitmaps of the same asset, each stretched to 460 wide. The
		/// second is tinted and passed for the remaining two states. The label fills the button's
		/// anchor bounds and is centred both ways, so it follows the button's size.
		/// </summary>
		private FancyButton _CreateButton(string text)
		{
            BitmapBase normal = new BitmapBase(common.bluebutton, false);
            normal.Width = (float)460.0;
            BitmapBase disabled = new BitmapBase(common.bluebutton, false);
            disabled.Width = (float)460.0;
            Colorize.Tint(disabled, 0, 0.2f);

            FancyButton button = new FancyButton(normal.Width, normal.Height, normal, disabled, disabled);
			button.Visible = true;

			TextBase tfBtn = new TextBase()
			{
				FontName = "rajdhani_semibold",
				TextColor = 0x3A3532,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.MIDDLE,
				Width = button.AnchorBounds.Width,
				Height = button.AnchorBounds.Height,
				FontSize = 40,
				Text = text
			};
			button.AddChild(tfBtn);

			return button;
		}

		private void _CreateWidgets()
		{
			// The window takes 90% of the viewport in each direction; a 1000 x 800 viewport gives
			// 900 x 720. Every later position is measured inside its content area.
			Rectangle viewport = LocalViewport;

			// Bg
			_window = new TopBarWindow(viewport.Width * 0.9f, viewport.Height * 0.9f, "menu.DIRTTRACK_MENU_TITLE".LocString(), TopBarWindow.Style.LargeMenu)
			{
				Name = "content_window",
				HAnchor = HorizontalAnchor.CENTER,
				VAnchor = VerticalAnchor.CENTER,
				VPadding = 50.0f
			};
			AddChild(_window);

			tf_status = new TextBase()
			{
				Name = "tf_status",
				FontName = "rajdhani_semibold",
				FontSize = 45,
				TextColor = 0x9698F4,
				Width = 500,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.TOP,
				Text = string.Empty
			};

			// This centres the status text horizontally and sits it 20 above the content's bottom
			// edge. _AlignAssets later moves it to the top, so these values only hold until then.
			tf_status.X = _window.content.AnchorBounds.X + _window.content.AnchorBounds.Width * 0.5f - tf_status.Width * 0.5f;
			tf_status.Y = _window.content.AnchorBounds.Y + _window.content.AnchorBounds.Height - tf_status.TextHeight - 20.0f;

			_window.content.AddChild(tf_status);

			tf_progressCounter = new TextBase()
			{
				Name = "tf_progressCounter",
				FontName = "rajdhani_semibold",
				FontSize = 50,
				TextColor = 0xC0C0C0,
				Width = _window.content.AnchorBounds.Width,
				Align = TextFormatAlign.CENTER,
				VAlign = TextFormatVAlign.TOP,
				Text = "?/?"
			};

			_window.content.AddChild(tf_progressCounter);

			btn_leaderboard = _CreateButton("menu.LEADERBOARD_BUTTON".LocString());
			_window.content.AddChild(btn_leaderboard);

			// Participants List
            ListSettings participant_listSettings = new ListSettings(
                new TopAlignedList(),
                typeof(ParticipantEntry),
                new Rectangle(600, 100, 600, 600),
                new Rectangle(600, 100, 600, 600),
                1, 1, 0, 0,
                false,
                0.1f, 0.1f,
				0.75f, 20.0f
            );

            // The participants list sits at X 600, Y 100 in the content, beside the task list,
            // which starts at the origin.
            lst_participants = new ScrollableListView(participant_listSettings)
            {
                Name = "lst_participants"
            };
            lst_participants.AddMask();
            _window.content.AddChild(lst_participants);

			// Task List
			ListSettings tasks_listSettings = new ListSettings(
				new TopAlignedList(),
				typeof(TaskButton),
				new Rectangle(0, 0, 600, 600),
				new Rectangle(0, 0, 600, 600), 
				1, 3, 0, 0,
				false,
				0.1f, 0.1f,
				0.75f, 20.0f
			);

			lst_task = new ScrollableListView(tasks_listSettings)
			{
				Name = "lst_task"
			};
			lst_task.AddMask();
			_window.content.AddChild(lst_task);

            // The log list is 300 high. _AlignAssets moves it to Y 600, directly below the
            // 600-high task list.
            ListSettings tasks_log_listSettings = new ListSettings(
                new TopAlignedList(),
                typeof(TaskLogEntry),
                new Rectangle(0, 0, 600, 300),
                new Rectangle(0, 0, 600, 300),
                1, 1, 0, 0,
                false,
                0.1f, 0.1f,
                0.75f, 20.0f
            );


            lst_task_log = new ScrollableListView(tasks_log_listSettings)
            {
                Name = "lst_task_log"
            };

            lst_task_log.AddMask();
            _window.content.AddChild(lst_task_log);

			// The box receives whatever _boardVO holds at Init. _RefreshData sets Board again on
			// every push and every board change.
			mc_currentTaskBox = new CurrentTaskBox(_boardVO, _window.content.AnchorBounds.Height, Root);
			_window.content.AddChild(mc_currentTaskBox);

			mc_end_screen = new TaskEndScreen(_window.content.AnchorBounds.Width, _window.content.AnchorBounds.Height)
			{
				Name = "mc_end_screen",
				Visible = false
			};
			_window.content.AddChild(mc_end_screen);

			// The timer is created here but does not tick until OnPush starts it.
			_refreshTimer = new Ixtarex.Engine.UI.Flash.Display.Timer(1000 / 2);
			// Fills the status and counter once so they have text before the first tick. With no
			// board loaded yet, _UpdateProgress empties the "?/?" placeholder.
			_UpdateStatus();
			_UpdateProgress();

			_AlignAssets();
		}

		private void _AlignAssets()
		{
			// Final layout: the status goes to the top centre, the counter goes 10 below it across
			// the full width, and the button is centred 20 above the bottom edge. For example, a
			// content height of 700 and a button height of 80 put the button at content Y + 600.
			tf_status.X = _window.content.AnchorBounds.X + _window.content.AnchorBounds.Width * 0.5f - tf_status.Width * 0.5f;
			tf_status.Y = 0;

			tf_progressCounter.X = 0;
			tf_progressCounter.Y = tf_status.Y + tf_status.Height + 10;

			btn_leaderboard.X = _window.content.AnchorBounds.X + _window.content.AnchorBounds.Width * 0.5f - btn_leaderboard.Width * 0.5f;
			btn_leaderboard.Y = _window.content.AnchorBounds.Y + _window.content.AnchorBounds.Height - btn_leaderboard.Height - 20;

			lst_task_log.Y = 600;

			// Right-aligns the box so its right edge meets the content's right edge.
			mc_currentTaskBox.X = _window.content.AnchorBounds.X + _window.content.AnchorBounds.Width - mc_currentTaskBox.Width;
		}

		private void _RefreshData()
		{
			// Clears the box's task before the new board arrives, so it cannot keep showing a task
			// from the old board. _CheckMyTask or a tap on a task row sets it again.
			mc_currentTaskBox.VO = null;
			_boardVO = Bridge.GetBoard();
			mc_currentTaskBox.Board = _boardVO;

			lst_participants.ItemCount = _boardVO.Participants.Count;
			// Task rows list the board's Tasks first, then its Actives. OnTaskItemSet splits the
			// row index on this same boundary.
			lst_task.ItemCount = _boardVO.Tasks.Count + _boardVO.Actives.Count;
			lst_task_log.ItemCount = _boardVO.Logs.Count;
		}

		/// <summary>
		/// Completion takes precedence over expiry: a task that can be completed is finished even
		/// if it has also expired. In both cases the result animation starts before the bridge
		/// call. Without a task of the player's own, nothing changes and the box stays cleared by
		/// _RefreshData.
		/// </summary>
		private void _CheckMyTask()
		{
			if (_boardVO.MyTask != null)
			{
				mc_currentTaskBox.VO = _boardVO.MyTask;

				if (_boardVO.MyTask.CanBeCompleted)
				{
					_ShowTaskResult(success:true);
					Bridge.FinishMyActiveTask();
				}
				else if(_boardVO.MyTask.CanBeCancelled && _boardVO.MyTask.HasExpired)
				{
					_ShowTaskResult(success:false);
					Bridge.DeleteMyActiveTask();
				}
			}
		}

		private void _ShowTaskResult(bool success)
		{
			mc_end_screen.IsSuccess = success;
			mc_end_screen.Visible = true;
			// Removing the handler before adding it keeps exactly one subscription when results
			// are shown repeatedly, so _OnAnimationDone runs once per animation.
			mc_end_screen.AnimationDone -= _OnAnimationDone;
			mc_end_screen.AnimationDone += _OnAnimationDone;
			mc_end_screen.StartAmim();
		}

		private void _OnAnimationDone()
		{
			mc_end_screen.Visible = false;
		}

		private void _UpdateStatus()
		{
			// When the event is over, the text counts down to the next start; otherwise it counts
			// down to the current end.
			if (Bridge.IsEventOver())
			{
				tf_status.Text = TextUtilities.FormatTime(Bridge.GetTimeUntilEventStarts());
			}
			else
			{
				tf_status.Text = TextUtilities.FormatTime(Bridge.GetTimeUntilEventEnd());

			}
		}

		private void _UpdateProgress()
		{
			if (_boardVO?.Me != null)
			{
				// For example, TaskCount 2 and TaskLimit 5 show "2/5". With no board or no Me
				// entry, the text is empty.
				tf_progressCounter.Text = string.Format("{0}/{1}", _boardVO.Me.TaskCount, _boardVO.Me.TaskLimit);
			}
			else
			{
				tf_progressCounter.Text = string.Empty;
			}
		}

		private void _UpdateItemTimers()
		{
			// Only entries that are TaskButton instances get their timers updated; any other
			// display objects the list returns are skipped.
			DisplayObject[] items = lst_task.GetAllDisplayItems();

			foreach(DisplayObject displayObj in items)
			{
				if (displayObj is TaskButton task)
				{
					task.UpdateTimer();
				}
			}
		}

		private void OnCloseButtonTap(object sender, TouchEventArgs touchEvent)
		{
			MenuStack.Pop();
		}

		/// <summary>
		/// Runs on each timer tick and updates the countdown text, the progress line, every
		/// displayed task row's timer and the current task box.
		/// </summary>
		private void OnRefreshTimers(object sender, EventArgs e)
		{
			_UpdateStatus();
			_UpdateProgress();
			_UpdateItemTimers();
			mc_currentTaskBox.UpdateTimer();
		}

		/// <summary>
		/// Reloads the board and list counts only. Unlike OnPush, it does not call _CheckMyTask, so
		/// a task that became finishable meanwhile is handled at the next push.
		/// </summary>
		public void OnBoardChangedEvent()
		{
			_RefreshData();
		}

		private void OnParticipantItemSet(object sender, ListViewItemEventArgs e)
		{
			ParticipantEntry entry = e.DisplayItem as ParticipantEntry;
			// ItemIndex stays below Participants.Count because _RefreshData set that count as the
			// list's ItemCount.
			entry.VO = this._boardVO.Participants[e.ItemIndex];
		}

		private void OnTaskItemSet(object sender, ListViewItemEventArgs e)
		{
			TaskButton entry = e.DisplayItem as TaskButton;

			// Example: 3 Tasks and 2 Actives give 5 rows. Index 1 shows Tasks[1]; index 4 becomes
			// 4 − 3 = 1 and shows Actives[1].
			if (e.ItemIndex < _boardVO.Tasks.Count)
			{
				entry.VO = this._boardVO.Tasks[e.ItemIndex];
			}
			else
			{
				int new_index = e.ItemIndex-_boardVO.Tasks.Count;
				entry.VO = this._boardVO.Actives[new_index];
			}
		}

		private void OnLogItemSet(object sender, ListViewItemEventArgs e)
		{
			TaskLogEntry entry = e.DisplayItem as TaskLogEntry;
			entry.VO = this._boardVO.Logs[e.ItemIndex];
		}

		private void OnTaskTap(object sender, ListViewItemEventArgs e)
		{
			// Tapping a task row shows that row's VO in the current-task box, replacing whatever
			// it showed before.
			TaskButton entry = e.DisplayItem as TaskButton;
			mc_currentTaskBox.VO = entry.VO;
		}

		public void OnTapLeaderboard(object sender, TouchEventArgs touchEvent)
		{
			// Opens the leaderboard menu on top of this one, using the id the bridge reports.
			LeaderboardMenuParams p = new LeaderboardMenuParams();
			p.leaderboardId = Bridge.GetLeaderboardId();
			MenuStack.Push(typeof(LeaderboardMenu), p);
		}

		protected override void Init()
		{
			base.Init();
			// Widgets are built once here, before any push, because OnPush and the listener
			// methods use these fields.
			_CreateWidgets();
		}

		protected override void OnPush(object sender, MenuEventArgs e)
		{
			base.OnPush(sender,e);
			// Data is loaded before the player's task is checked, since _CheckMyTask reads the new
			// _boardVO. Only then does the timer start.
			_RefreshData();
			_CheckMyTask();
			_refreshTimer.Start();
		}

		protected override void OnPop(object sender, EventArgs e)
		{
			// Stopping the timer first means no tick runs against this menu while the base pop
			// proceeds.
			_refreshTimer.Stop();
			base.OnPop(sender,e);
		}

		/// <summary>
		/// Subscribes handlers on widgets made in _CreateWidgets, so those widgets must exist by
		/// then. Each subscription here has a matching removal in UnregisterBaseListeners.
		/// </summary>
		protected override void RegisterBaseListeners()
		{
			base.RegisterBaseListeners();

			_refreshTimer.Tick += OnRefreshTimers;

			_window.closeButton.TouchTap += OnCloseButtonTap;

			lst_participants.ItemData += OnParticipantItemSet;
			lst_task.ItemData += OnTaskItemSet;
			lst_task.ItemTap += OnTaskTap;
			lst_task_log.ItemData += OnLogItemSet;

			btn_leaderboard.TouchTap += OnTapLeaderboard;

			// Bridge is resolved from Root here and again in UnregisterBaseListeners. Both calls
			// must reach the same bridge for the handler to be removed.
			Bridge.BoardChanged += OnBoardChangedEvent;
		}

		protected override void UnregisterBaseListeners()
		{	
			_refreshTimer.Tick -= OnRefreshTimers;

			_window.closeButton.TouchTap -= OnCloseButtonTap;

			lst_participants.ItemData -= OnParticipantItemSet;
			lst_task.ItemData -= OnTaskItemSet;
			lst_task.ItemTap -= OnTaskTap;
			lst_task_log.ItemData -= OnLogItemSet;

			btn_leaderboard.TouchTap -= OnTapLeaderboard;

			Bridge.BoardChanged -= OnBoardChangedEvent;

			base.UnregisterBaseListeners();
		}
		/// <summary>
		/// Level 0 means a field of this class; any higher level is passed to the base class at one
		/// level lower. Tokens 1–11 write the matching field with a cast, so a value of the wrong
		/// type throws InvalidCastException. Token 12 is Bridge, a computed property, so writes to
		/// it are ignored. Unknown tokens throw FastAccessException.
		/// </summary>
		void Ixtarex.Aspects.IFastAccess.SetFastValue(int token, int level, object value) {
			if (level != 0) base.SetFastValueAtLevel(token, level - 1, value); else switch(token) {
			case 12: break;
			case 1: this._boardVO = (UserInterface.Bridges.ClanCompetition.BoardVO) value; break; 
			case 2: this._refreshTimer = (Ixtarex.Engine.UI.Flash.Display.Timer) value; break; 
			case 3: this._window = (UserInterface.Widgets.FlatGrey.TopBarWindow) value; break; 
			case 4: this.tf_status = (UserInterface.Controls.TextBase) value; break; 
			case 5: this.tf_progressCounter = (UserInterface.Controls.TextBase) value; break; 
			case 6: this.btn_leaderboard = (UserInterface.Widgets.FancyButton) value; break; 
			case 7: this.lst_participants = (Ixtarex.Engine.UI.Controls.ScrollableListView) value; break; 
			case 8: this.lst_task = (Ixtarex.Engine.UI.Controls.ScrollableListView) value; break; 
			case 9: this.lst_task_log = (Ixtarex.Engine.UI.Controls.ScrollableListView) value; break; 
			case 10: this.mc_end_screen = (UserInterface.Menus.ClanCompetition.TaskEndScreen) value; break; 
			case 11: this.mc_currentTaskBox = (UserInterface.Menus.ClanCompetition.CurrentTaskBox) value; break; 
			default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
		} 
		/// <summary>
		/// Reads mirror the writes, with the same tokens, level routing and exception. Token 12
		/// returns the bridge resolved from Root at the time of the call.
		/// </summary>
		object Ixtarex.Aspects.IFastAccess.GetFastValue(int token, int level) {
			object result;
			if (level != 0) result = base.GetFastValueAtLevel(token, level - 1); else switch(token) {
			case 1: result = (_boardVO); break; 
			case 2: result = (_refreshTimer); break; 
			case 3: result = (_window); break; 
			case 4: result = (tf_status); break; 
			case 5: result = (tf_progressCounter); break; 
			case 6: result = (btn_leaderboard); break; 
			case 7: result = (lst_participants); break; 
			case 8: result = (lst_task); break; 
			case 9: result = (lst_task_log); break; 
			case 10: result = (mc_end_screen); break; 
			case 11: result = (mc_currentTaskBox); break; 
			case 12: result = (this.Bridge); break; 
			default: throw new Ixtarex.Aspects.FastAccessException(token);
			}
			return result;
		}
		/// <summary>
		/// Maps a key of type name and member name to a token. The map is built on first use, and
		/// the Synchronized attribute locks the type during each call, so only one caller builds
		/// it. A key found here gets the level shifted into bits 24 and up: token 8 at level 1
		/// gives 8 | 1&lt;&lt;24 = 16777224. A key not found here is looked up in MenuBase at level
		/// + 1.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)] 
		new protected static int cdb(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level) {
			if (__FastAccessMap == null) __FastAccessMap = new Dictionary<FastTokenKey, int>(12) { { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "_boardVO"), 1}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "_refreshTimer"), 2}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "_window"), 3}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "tf_status"), 4}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "tf_progressCounter"), 5}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "btn_leaderboard"), 6}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "lst_participants"), 7}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "lst_task"), 8}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "lst_task_log"), 9}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "mc_end_screen"), 10}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "mc_currentTaskBox"), 11}
			, { new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.ClanCompetitionMenu", "Bridge"), 12}
			};
			int value;
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value)) value = MenuBase.GetFastTokenAtLevel(fastTokenKey, level + 1); else value |= level << 24;
			return value;
		} 
		private static Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;
	}
}
