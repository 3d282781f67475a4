/*
 * Shows one clan competition task in a 500-wide panel and sends its button taps to the clan
 * competition bridge. The controls are built the first time the box is added to the stage. Button
 * handlers are attached on each add and removed on each removal. Assigning VO redraws the panel
 * through SetContent, which picks one of three states: empty, waiting with a skip price, or the
 * task itself with start and delete buttons. UpdateTimer refreshes only the countdown texts, and
 * the IFastAccess members read and write the box's fields by integer token, passing other levels
 * down to the Sprite base.
 */
using System;
using System.Linq;
using Game.Utils;
using Game.Utils.TokenTables;
using Ixtarex.Aspects;
using Ixtarex.Engine.UI.Flash.Display;
using Ixtarex.Engine.UI.Flash.Filters;
using Ixtarex.Engine.UI.Flash.Text;
using UserInterface.Assets;
using UserInterface.Bridges;
using UserInterface.Bridges.ClanCompetition;
using UserInterface.Controls;
using UserInterface.Managers;
using UserInterface.Utilities;
using UserInterface.Widgets;

namespace UserInterface.Menus.ClanCompetition
{
	/// <summary>
	/// Implements IFastAccess so its members can be read and written by token through cdc,
	/// GetFastValue and SetFastValue.
	/// </summary>
	public class CurrentTaskBox : Sprite, IFastAccess
	{
		/// <summary>
		/// Backing field for VO; fast access token 1 writes it directly without redrawing, while
		/// token 18 goes through the setter.
		/// </summary>
		private TaskVO _vo;
		//ASSETS
		Sprite bounds;
		/// <summary>
		/// Dark panel behind the task; SetContent tints it green for the player's own task and back
		/// to dark otherwise.
		/// </summary>
		Sprite mc_bg_image;

		

		TextBase tf_top_label;
		TextBase tf_points;
		TextBase tf_desc;
		TextBase tf_timer;
		TextBase tf_current_quantity;
		TextBase tf_available_in;
		TextBase tf_duration;

		BitmapBase mc_task_image;

		FancyButton _btnStart;
		FancyButton _btnDelete;
		FancyButton _btnRefresh;

		/// <summary>
		/// Label of the refresh button, kept so the skip price can be rewritten without rebuilding
		/// the button.
		/// </summary>
		TextBase _refreshLabel;
		/// <summary>
		/// Set by every CreateButton call to the label it just made, so it only refers to a given
		/// button right after that call.
		/// </summary>
		TextBase _lastButtonLabel;

		/// <summary>
		/// Panel height from the constructor, used for the backdrop and to anchor the buttons to
		/// its bottom edge.
		/// </summary>
		private float _height;

		private RootManager _root;

		/// <summary>
		/// Lazily built table from type and member name to token, shared by all instances.
		/// </summary>
		private static System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int> __FastAccessMap;

		private ClanCompetitionBridge Bridge
		{
			get
			{
				// Null when no root manager was given, so every Bridge call below needs a root.
				return _root?.GetBridge<ClanCompetitionBridge>();
			}
		}

		public TaskVO VO
		{
			get
			{
				return _vo;
			}

			set
			{
				// The field is stored before SetContent runs because SetContent reads _vo rather
				// than the argument.
				_vo = value;
				SetContent();
			}
		}

		public BoardVO Board { get; internal set; }

		/// <summary>
		/// Only stores its arguments; no controls exist until the box reaches the stage.
		/// </summary>
		public CurrentTaskBox(BoardVO board, float height, RootManager root)
		{
			Board = board;
			_height = height;
			_root = root;
			// The handler stays attached. Adding the box to the stage again reuses the existing
			// children and subscribes the buttons again.
			AddedToStage += Init;
		}

		private void Init(object sender, EventArgs e)
		{
			// bounds is the first control ElementsSetup creates, so a non-null value means the
			// controls already exist and a later stage add only subscribes the handlers again.
			if (bounds == null)
			{
				ElementsSetup();
			}
			AddBaseEventListener();
		}

		void ElementsSetup()
		{
			// Half-transparent black backdrop covering the full 500 by height area; the button Y
			// values below are measured from its bottom edge.
			bounds = new Sprite();
			bounds.Graphics.BeginFill(0x000000);
			bounds.Graphics.DrawRect(0, 0, 500, _height);
			bounds.Graphics.EndFill();

			bounds.Alpha = 0.5f;
			AddChild(bounds);

			//BG
			mc_bg_image = new Sprite();
			mc_bg_image.Graphics.BeginFill(0x232323);
			mc_bg_image.Graphics.DrawRect(0, 0, 450, 450);
			mc_bg_image.Graphics.EndFill();
			// Centres the 450-wide background in the 500-wide backdrop: 250 - 225 = 25, the same X
			// used by the text fields.
			mc_bg_image.X = bounds.Width * 0.5f - mc_bg_image.Width * 0.5f;
			mc_bg_image.Y = 25;
			AddChild(mc_bg_image);

			//TASK
			mc_task_image = new BitmapBase();
			AddChild(mc_task_image);

			//TOP LABEL
			tf_top_label = new TextBase();
			tf_top_label.Name = "tf_top_label";
			tf_top_label.FontName = "rajdhani_semibold";
			tf_top_label.FontSize = 100;
			tf_top_label.TextColor = 0xFFFFFF;
			tf_top_label.Width = mc_bg_image.Width;
			tf_top_label.Align = TextFormatAlign.Center;
			tf_top_label.VAlign = TextFormatVAlign.Middle;
			tf_top_label.X = 25;
			tf_top_label.Y = 10;
			tf_top_label.Text = "TASK";
			AddChild(tf_top_label);
			// Text fields start hidden; SetContent decides which ones to show.
			tf_top_label.Visible = false;



			//DESCRIPTION
			tf_desc = new TextBase();
			tf_desc.Name = "tf_desc";
			tf_desc.FontName = "rajdhani_semibold";
			tf_desc.FontSize = 100;
			tf_desc.TextColor = 0xFFFFFF;
			tf_desc.Width = mc_bg_image.Width;
			tf_desc.Align = TextFormatAlign.Center;
			tf_desc.VAlign = TextFormatVAlign.Middle;
			tf_desc.X = 25;
			// The description sits below the top label measured with its placeholder text, so the
			// gap comes from the font size, not from the task title.
			tf_desc.Y = tf_top_label.Y + tf_top_label.TextHeight + 10;
			tf_desc.Text = "DO STUFF";
			AddChild(tf_desc);
			tf_desc.Visible = false;

			// CURRENT QUANTITY
			tf_current_quantity = new TextBase();
			tf_current_quantity.Name = "tf_current_quantity";
			tf_current_quantity.FontName = "rajdhani_semibold";
			tf_current_quantity.FontSize = 65;
			tf_current_quantity.TextColor = 0xFFFFFF;
			tf_current_quantity.Width = mc_bg_image.Width;
			tf_current_quantity.Align = TextFormatAlign.Center;
			tf_current_quantity.VAlign = TextFormatVAlign.Middle;
			tf_current_quantity.X = 25;
			tf_current_quantity.Y = 75;
			tf_current_quantity.Text = "DO STUFF";
			AddChild(tf_current_quantity);
			tf_current_quantity.Visible = false;

			//TIMER
			tf_timer = new TextBase();
			tf_timer.Name = "tf_timer";
			tf_timer.FontName = "rajdhani_semibold";
			tf_timer.FontSize = 100;
			tf_timer.TextColor = 0xFFFFFF;
			tf_timer.Width = mc_bg_image.Width;
			tf_timer.Align = TextFormatAlign.Center;
			tf_timer.VAlign = TextFormatVAlign.Middle;
			tf_timer.Text = "DO STUFF";
			tf_timer.X = 25;
			// Places the timer near the bottom of the background: background Y 25 plus height 450
			// gives 475, minus the text height and 65.
			tf_timer.Y = mc_bg_image.Y + mc_bg_image.Height - tf_timer.TextHeight - 65;
			AddChild(tf_timer);
			tf_timer.Visible = false;

			// AVAILABLE IN
			tf_available_in = new TextBase();
			tf_available_in.Name = "tf_available_in";
			tf_available_in.FontName = "rajdhani_semibold";
			tf_available_in.FontSize = 100;
			tf_available_in.TextColor = 0xFFFFFF;
			tf_available_in.Width = mc_bg_image.Width;
			tf_available_in.Align = TextFormatAlign.Center;
			tf_available_in.VAlign = TextFormatVAlign.Middle;
			tf_available_in.X = 25;
			tf_available_in.Y = bounds.Y + 100;
			tf_available_in.Text = "menu.AVAILABLE_IN".LocString();
			AddChild(tf_available_in);
			tf_available_in.Visible = false;

			//POINTS
			tf_points = new TextBase();
			tf_points.Name = "tf_points";
			tf_points.FontName = "rajdhani_semibold";
			tf_points.FontSize = 100;
			tf_points.TextColor = 0xFFFFFF;
			tf_points.Width = mc_bg_image.Width;
			tf_points.Align = TextFormatAlign.Center;
			tf_points.VAlign = TextFormatVAlign.Middle;
			tf_points.X = 25;
			tf_points.Y = tf_desc.Y + tf_desc.TextHeight + 20;
			tf_points.Text = "x points";
			AddChild(tf_points);
			tf_points.Visible = false;

			//Duration
			tf_duration = new TextBase();
			tf_duration.Name = "tf_duration";
			tf_duration.FontName = "rajdhani_semibold";
			tf_duration.FontSize = 65;
			tf_duration.TextColor = 0xFFFFFF;
			tf_duration.Width = mc_bg_image.Width;
			tf_duration.Align = TextFormatAlign.Center;
			tf_duration.VAlign = TextFormatVAlign.Middle;
			tf_duration.X = 25;
			tf_duration.Y = 10;
			tf_duration.Text = "x points";
			AddChild(tf_duration);
			tf_duration.Visible = false;

			_btnStart = CreateButton("menu.START_BTN_CAPS".LocString());
			_btnStart.X = bounds.X + bounds.Width * 0.5f - _btnStart.Width * 0.5f;
			// The start button sits 10 above the bottom of the backdrop.
			_btnStart.Y = bounds.Y + bounds.Height - _btnStart.Height - 10;
			AddChild(_btnStart);

			_btnDelete = CreateButton("menu.DELETE_BTN_CAPS".LocString());
			_btnDelete.X = bounds.X + bounds.Width * 0.5f - _btnDelete.Width * 0.5f;
			// Delete and refresh share the same position 200 above the bottom; SetContent never
			// shows both, since the wait state hides delete and the task state hides refresh.
			_btnDelete.Y = bounds.Y + bounds.Height - _btnDelete.Height - 200;
			AddChild(_btnDelete);

			// Reads VO, which is still null at this point unless VO was assigned before the box
			// was added to the stage. The skip price on the button label is refreshed by
			// SetContent when the wait state is shown.
			ITokenTable table = Bridge.GetSkipCost(VO);
			// Takes the first token amount as the price, or 0 when the table is empty.
			int priceSkipTask = table.Any() ? table.First().Amount : 0;
			_btnRefresh = CreateButton("menu.GET_NOW_BTN_CAPS".LocString(priceSkipTask));
			// Must follow CreateButton immediately, since the next CreateButton call would replace
			// _lastButtonLabel.
			_refreshLabel = _lastButtonLabel;
			_btnRefresh.X = bounds.X + bounds.Width * 0.5f - _btnRefresh.Width * 0.5f;
			_btnRefresh.Y = bounds.Y + bounds.Height - _btnRefresh.Height - 200;
			AddChild(_btnRefresh);
			_btnRefresh.Visible = false;
			BitmapBase icoGem = new BitmapBase(currencies.icon_gem, false, 50, 50);
			icoGem.Name = "ico_gem";
			icoGem.Width = 50;
			// Copying the horizontal scale keeps the icon's aspect after its width is set to 50.
			icoGem.ScaleY = icoGem.ScaleX;
			// Puts the gem 125 in from the right edge of the button and centres it vertically.
			icoGem.X = _btnRefresh.Width - 125;
			icoGem.Y = _btnRefresh.Height * 0.5f - icoGem.Height * 0.5f;
			_btnRefresh.AddChild(icoGem);
		}

		void AddBaseEventListener()
		{
			// Counterpart of RemoveBaseEventListener; the pair keeps one handler per button across
			// repeated stage adds.
			_btnStart.TouchTap += OnStartButton;
			_btnDelete.TouchTap += OnDeleteButton;
			_btnRefresh.TouchTap += OnRefreshButton;
			RemovedFromStage += OnRemovedFromStage;
		}

		void OnRemovedFromStage(object sender, EventArgs e)
		{
			// Detaches itself so the next AddedToStage, which subscribes it again through Init,
			// does not stack a second handler.
			RemovedFromStage -= OnRemovedFromStage;
			RemoveBaseEventListener();
		}

		void RemoveBaseEventListener()
		{
			_btnStart.TouchTap -= OnStartButton;
			_btnDelete.TouchTap -= OnDeleteButton;
			_btnRefresh.TouchTap -= OnRefreshButton;
		}

		void OnRefreshButton(object sender, TouchEventArgs touchEvent)
		{
			// Sends the skip request without checking state; SetContent makes this button visible
			// only in the wait state.
			Bridge.SkipTaskWait(_vo);
		}

		void OnStartButton(object sender, TouchEventArgs touchEvent)
		{
			// interactable is computed in SetContent from the task count and limit, so a tap on a
			// disabled start button does nothing.
			if(_btnStart.interactable)
			{
				Bridge.StartTask(_vo);
			}
		}

		void OnDeleteButton(object sender, TouchEventArgs touchEvent)
		{
			// No task means nothing to delete; this check comes before the ownership test, which
			// reads _vo.
			if (_vo == null)
			{
				return;
			}

			if (!_btnDelete.interactable)
			{
				return;
			}

			// The player's own task is removed through a separate bridge call that takes no task
			// argument.
			if (_vo.IsMine)
			{
				Bridge.DeleteMyActiveTask();
			}
			else
			{
				Bridge.DeleteTask(_vo);
			}
		}

		void SetContent()
		{
			if (_vo == null)
			{
				ClearContent();
			}
			else
			{
				// Wait state: a task that is neither available nor the player's own shows only the
				// timer icon, the countdown and the skip button with its current price.
				if (!_vo.IsAvailable && !_vo.IsMine)
				{
					ClearContent();
					mc_task_image.Visible = true;
					mc_task_image.Img = common.icn_timer;

					ITokenTable skipTable = Bridge.GetSkipCost(_vo);
					// Rewrites the stored refresh label because the price from ElementsSetup was
					// read before this task was set.
					_refreshLabel.Text = "menu.GET_NOW_BTN_CAPS".LocString(skipTable.Any() ? skipTable.First().Amount : 0);
					_btnRefresh.Visible = true;
					tf_timer.Visible = true;
					tf_available_in.Visible = true;
					ScaleAndPlaceImage();
					UpdateTimer();

				}
				else
				{
					// Task state: hides the wait-state controls one by one because ClearContent is
					// not called on this path.
					tf_current_quantity.Visible = false;
					_btnRefresh.Visible = false;
					tf_timer.Visible = false;
					tf_available_in.Visible = false;
					mc_task_image.Visible = true;
					tf_duration.Text = TextUtilities.FormatTime(_vo.TimeLeft);
					tf_duration.Visible = true;
					tf_top_label.Text = _vo.Title;
					tf_top_label.Visible = true;
					tf_desc.Text = _vo.Description;
					tf_desc.Visible = true;
					tf_points.Text = _vo.Points.ToString();
					tf_points.Visible = true;
					// Locked tasks show a lock icon instead of the task image.
					if (_vo.IsLocked)
					{
						mc_task_image.Img = common.icon_lock;
					}
					else
					{
						mc_task_image.Img = _vo.Image;
					}

					// For the player's own task the title gives way to a progress count, for
					// example 3/10, and the panel turns green.
					if (_vo.IsMine)
					{
						tf_top_label.Visible = false;
						tf_current_quantity.Visible = true;
						tf_current_quantity.Text = $"{_vo.Progress.CurrentAmount}/{_vo.Progress.TotalAmount}";
						UpdateTimer();
						Colorize.Tint(mc_bg_image, 0x48974F, 1f);
					}
					else
					{
						Colorize.Tint(mc_bg_image, 0x232323, 1f);
					}

					ScaleAndPlaceImage();

					// Delete shows for own or available tasks; for other players' tasks it is
					// enabled only when the player may delete.
					_btnDelete.Visible = _vo.IsMine || _vo.IsAvailable;
					_btnDelete.interactable = _vo.IsMine || Board.Me.CanDelete;

					_btnStart.Visible = _vo.IsAvailable && !_vo.IsLocked;
					// Start is enabled only while the player is under the task limit and has no
					// task running, for example TaskCount 2 with TaskLimit 3 and MyTask null.
					_btnStart.interactable = Board.Me.TaskCount < Board.Me.TaskLimit && Board.MyTask == null;
				}
			}
		}

		void ClearContent()
		{
			// Resets the tint so an empty box does not stay green from a previous own task.
			Colorize.Tint(mc_bg_image, 0x232323, 1f);
			tf_top_label.Visible = false;
			tf_desc.Visible = false;
			tf_points.Visible = false;
			tf_current_quantity.Visible = false;
			tf_timer.Visible = false;
			tf_available_in.Visible = false;
			tf_duration.Visible = false;

			mc_task_image.Visible = false;
			_btnDelete.Visible = false;
			_btnStart.Visible = false;
			_btnRefresh.Visible = false;
		}

		private void ScaleAndPlaceImage()
		{
			// Fixed 75-wide image with matching vertical scale; X centres it in the 500-wide
			// backdrop: 250 - 37.5 = 212.5.
			mc_task_image.Width = 75;
			mc_task_image.ScaleY = mc_task_image.ScaleX;
			mc_task_image.X = bounds.X + bounds.Width * 0.5f - mc_task_image.Width * 0.5f;
			// Placed below the description using its current text height.
			mc_task_image.Y = tf_desc.Y + tf_desc.TextHeight + 10;
		}

		FancyButton CreateButton(string text)
		{
			// Both states use the same 460-wide bitmap; the pressed one is darkened with a 20
			// percent black tint.
			BitmapBase normal = new BitmapBase(common.bluebutton, false, 50, 50);
			normal.Width = 460;
			var pressed = new BitmapBase(common.bluebutton, false, 50, 50);
			pressed.Width = 460;
			Colorize.Tint(pressed, 0x000000, 0.2f);

			// The pressed bitmap fills both of the last two constructor arguments.
			FancyButton button = new FancyButton(normal.Width, normal.Height, normal, pressed, pressed);

			TextBase tfd = new TextBase();
			tfd.FontName = "rajdhani_semibold";
			tfd.TextColor = 0x3A3532;
			tfd.Align = TextFormatAlign.Center;
			tfd.VAlign = TextFormatVAlign.Bottom;
			tfd.FontSize = 40;
			// The label covers the whole button with bottom-aligned text.
			tfd.Width = button.AnchorBounds.Width;
			tfd.Height = button.AnchorBounds.Height;
			tfd.Text = text;
			_lastButtonLabel = tfd;

			button.AddChild(tfd);

			return button;
		}

		/// <summary>
		/// Refreshes only the countdown texts without changing visibility: tf_timer for a task not
		/// yet available, tf_duration for the player's own task, and both for an own task that is
		/// not available.
		/// </summary>
		public void UpdateTimer()
		{
			if (_vo != null)
			{
				if (!_vo.IsAvailable)
				{
					tf_timer.Text = TextUtilities.FormatTime(_vo.TimeLeft);
				}

				if (_vo.IsMine)
				{
					tf_duration.Text = TextUtilities.FormatTime(_vo.TimeLeft);
				}	
			}
		}

		/// <summary>
		/// Synchronized on a static method locks on the type, so the lazy map creation cannot run
		/// twice at the same time.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		protected static int cdc(Ixtarex.Aspects.FastTokenKey fastTokenKey, int level)
		{
			if (__FastAccessMap == null)
				__FastAccessMap = new System.Collections.Generic.Dictionary<Ixtarex.Aspects.FastTokenKey, int>(19)
					{
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_vo"), 1},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "bounds"), 2},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "mc_bg_image"), 3},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_top_label"), 4},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_points"), 5},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_desc"), 6},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_timer"), 7},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_current_quantity"), 8},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_available_in"), 9},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "tf_duration"), 10},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "mc_task_image"), 11},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_btnStart"), 12},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_btnDelete"), 13},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_btnRefresh"), 14},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_height"), 15},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "_root"), 16},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "Bridge"), 17},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "VO"), 18},
						{new Ixtarex.Aspects.FastTokenKey("[UserInterface.dll]UserInterface.Menus.ClanCompetition.CurrentTaskBox", "Board"), 19}
					};
			int value;
			// Keys not in the map are looked up on the Sprite base with the level raised by one;
			// known keys pack the level into the top bits, for example tf_points at level 2 gives
			// 5 | (2 << 24) = 33554437.
			if (!__FastAccessMap.TryGetValue(fastTokenKey, out value))
				return Ixtarex.Engine.UI.Flash.Display.Sprite.GetFastTokenAtLevel(fastTokenKey, level + 1);
			else
				return value | (level << 24);
		}

		void IFastAccess.SetFastValue(int token, int level, object value)
		{
			// A non-zero level means the token belongs to a base class, so the call goes down with
			// the level reduced by one.
			if (level != 0)
				SetFastValueAtLevel(token, level - 1, value);
			else
				switch (token)
				{
					// Bridge has no setter, so writes to token 17 are ignored.
					case 17: break; // read only
					case 1: _vo = (UserInterface.Bridges.ClanCompetition.TaskVO)value; break;
					case 2: bounds = (Ixtarex.Engine.UI.Flash.Display.Sprite)value; break;
					case 3: mc_bg_image = (Ixtarex.Engine.UI.Flash.Display.Sprite)value; break;
					case 4: tf_top_label = (UserInterface.Controls.TextBase)value; break;
					case 5: tf_points = (UserInterface.Controls.TextBase)value; break;
					case 6: tf_desc = (UserInterface.Controls.TextBase)value; break;
					case 7: tf_timer = (UserInterface.Controls.TextBase)value; break;
					case 8: tf_current_quantity = (UserInterface.Controls.TextBase)value; break;
					case 9: tf_available_in = (UserInterface.Controls.TextBase)value; break;
					case 10: tf_duration = (UserInterface.Controls.TextBase)value; break;
					case 11: mc_task_image = (UserInterface.Controls.BitmapBase)value; break;
					case 12: _btnStart = (UserInterface.Widgets.FancyButton)value; break;
					case 13: _btnDelete = (UserInterface.Widgets.FancyButton)value; break;
					case 14: _btnRefresh = (UserInterface.Widgets.FancyButton)value; break;
					case 15: _height = (System.Single)value; break;
					case 16: _root = (UserInterface.Managers.RootManager)value; break;
					// Token 18 assigns through the VO setter and so redraws the box, while token 1
					// only stores the field.
					case 18: VO = (UserInterface.Bridges.ClanCompetition.TaskVO)value; break;
					case 19: Board = (UserInterface.Bridges.ClanCompetition.BoardVO)value; break;
					// Tokens outside 1 to 19 throw.
					default: throw new FastAccessException(token);
				}
		}

		object IFastAccess.GetFastValue(int token, int level)
		{
			// Mirrors SetFastValue: non-zero levels go to the base class.
			if (level != 0)
				return GetFastValueAtLevel(token, level - 1);
			else
				switch (token)
				{
					case 1: return _vo;
					case 2: return bounds;
					case 3: return mc_bg_image;
					case 4: return tf_top_label;
					case 5: return tf_points;
					case 6: return tf_desc;
					case 7: return tf_timer;
					case 8: return tf_current_quantity;
					case 9: return tf_available_in;
					case 10: return tf_duration;
					case 11: return mc_task_image;
					case 12: return _btnStart;
					case 13: return _btnDelete;
					case 14: return _btnRefresh;
					case 15: return _height;
					case 16: return _root;
					// Reads the Bridge property, so the result depends on _root at the time of the
					// read.
					case 17: return Bridge;
					case 18: return VO;
					case 19: return Board;
					default: throw new FastAccessException(token);
				}
		}
	}
}
